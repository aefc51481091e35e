// Resource ids of the files under Resources/; make-resource.sh rewrites this file from aapt's R.java.
namespace Pridavex.Droid
{
    public partial class Resource
    {
        public static partial class Animation
        {
            public const int fade_in = 0x7f050000;
            public const int puff_out = 0x7f050001;
            public const int slide_in_top = 0x7f050002;
            public const int slide_out_bottom = 0x7f050003;
        }
        public static partial class Attribute
        {
            public const int MvxBind = 0x7f010000;
        }
        public static partial class Dimension
        {
            public const int swipe_padding = 0x7f060001;
            public const int swipe_text = 0x7f060002;
            public const int swipe_width = 0x7f060000;
        }
        public static partial class Drawable
        {
            public const int action_rearne_end = 0x7f020000;
            public const int action_rearne_start = 0x7f020001;
            public const int action_reorder_end = 0x7f020002;
            public const int action_reorder_start = 0x7f020003;
            public const int icon_confirm = 0x7f020004;
            public const int icon_delete = 0x7f020005;
        }
        public static partial class Id
        {
            public const int button_add_account = 0x7f090009;
            public const int content_frame = 0x7f090004;
            public const int enter_new_account = 0x7f090010;
            public const int flContentRoot = 0x7f090001;
            public const int imageView = 0x7f090005;
            public const int ivAccountImage = 0x7f09000a;
            public const int ivReorder = 0x7f09000e;
            public const int labelView = 0x7f090006;
            public const int login_root = 0x7f090000;
            public const int miEditMode = 0x7f090011;
            public const int request_new_account = 0x7f09000f;
            public const int rvMainList = 0x7f090008;
            public const int swiperefresh = 0x7f090007;
            public const int tbTitle = 0x7f090003;
            public const int toolbar = 0x7f090002;
            public const int tvServiceDomain = 0x7f09000d;
            public const int tvServiceName = 0x7f09000b;
            public const int tvUserName = 0x7f09000c;
        }
        public static partial class Layout
        {
            public const int login_auth_activity = 0x7f040000;
            public const int root_navigation_activity = 0x7f040001;
            public const int select_account_listitem = 0x7f040002;
            public const int view_main = 0x7f040003;
            public const int view_main_account_item = 0x7f040004;
            public const int view_new_account_choice = 0x7f040005;
        }
        public static partial class Menu
        {
            public const int actionbar = 0x7f080000;
            public const int menu_add_account = 0x7f080001;
        }
        public static partial class Mipmap
        {
            public const int icon = 0x7f030000;
        }
        public static partial class Style
        {
            public const int AppTheme = 0x7f070000;
            public const int Confirmation_Theme = 0x7f070001;
        }
    }
}
