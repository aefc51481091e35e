/*
 * Holds one row of the account-type list. It finds the row's icon and label views in the inflated
 * item layout, binds them to an AccountListItem and gives the label a fixed style.
 * SelectAccountTypeAdapter creates it in OnCreateViewHolder, and recycles the bitmap exposed
 * through ImageView before each rebind and when the row is recycled.
 */
using System;

using Android.Runtime;
using Android.Views;

using Pridavex.Core.ViewModels;
using Pridavex.Core.Resources.Styles;
using Pridavex.Droid.CustomUI;
using Pridavex.UI.Converters;

using MvvmCross.Binding.BindingContext;
using MvvmCross.DroidX.RecyclerView;
using MvvmCross.Platforms.Android.Binding.BindingContext;
using Pridavex.Droid.Infrastructure.Extensions;

namespace Pridavex.Droid.Views.SelectAccountType
{
    public class AccountTypeView : MvxRecyclerViewHolder
    {
        private ImageViewX imageView;
        private TextViewX labelView;

        private const int ImageSize = 40;

        /// <summary>
        /// One converter is shared by every row, so all icons are converted at ImageSize by
        /// ImageSize, 40 by 40.
        /// </summary>
        public static readonly ResourceSvgPathToImageConverter ImageConverter = new ResourceSvgPathToImageConverter(ImageSize, ImageSize, "");

        public ImageViewX ImageView
        {
            get => imageView;
        }

        public TextViewX LabelView
        {
            get => labelView;
        }

        public AccountTypeView(View itemView, IMvxAndroidBindingContext context) : base(itemView, context)
        {
            Init();
        }

        /// <summary>
        /// The runtime uses this constructor when it wraps an existing Java object; it runs the
        /// same setup as the other constructor.
        /// </summary>
        public AccountTypeView(IntPtr handle, JniHandleOwnership ownership) : base(handle, ownership)
        {
            Init();
        }

        protected void Init()
        {
            imageView = ItemView.FindViewById<ImageViewX>(Resource.Id.imageView);
            labelView = ItemView.FindViewById<TextViewX>(Resource.Id.labelView);

            // Bind and ApplyStyles both use the fields found above, so the lookups must come
            // first.
            Bind();
            ApplyStyles();
        }

        public static int ViewHeight => 70;

        private void Bind()
        {
            // DelayBind holds the binding set until the holder gets its data context, so each row
            // binds to the AccountListItem it is given.
            this.DelayBind(() =>
            {
                var set = this.CreateBindingSet<AccountTypeView, AccountListItem>();

                set.Bind(labelView).To(m => m.Title);

                set.Bind(imageView).For(p => p.Image).To(m => m.IconPath).WithConversion(ImageConverter);

                set.Apply();
            });
        }

        #region Styles

        private static XStyle LabelStyle { get; } = new XStyle()
        {
            Text = ColorGuide.Black,
            Size = 16
        };

        private void ApplyStyles()
        {
            labelView.Style = LabelStyle;
        }

        #endregion
    }
}
