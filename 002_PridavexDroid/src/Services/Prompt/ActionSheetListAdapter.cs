/*
 * Fills an action sheet list from ActionSheetConfig.Options, drawing each row from the base layout
 * and then setting its text and optional left icon. Icons come from SVG resources rendered by
 * IImageService. When AddMarginForImage is set, a density-scaled gap separates the icon from the
 * text.
 */
using System.Linq;
using Android.Content;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.Widget;
using Pridavex.Core.Services.Interfaces;
using Pridavex.Core.Services.PromptService;
using Pridavex.Core.Services.PromptService.Configs;
using Pridavex.Droid.Infrastructure;
using MvvmCross.Platforms.Android;
using MvvmCross;
using System;
using Android.Graphics.Drawables;

namespace Pridavex.Droid.Services.Prompt
{
	public class ActionSheetListAdapter : ArrayAdapter<ActionSheetOption>
	{
		private readonly ActionSheetConfig config;
		private readonly IImageService imageService;
		public bool AddMarginForImage { get; set; } = true;

		public ActionSheetListAdapter(IntPtr handle, Android.Runtime.JniHandleOwnership transfer) : base(handle, transfer)
		{
		}

		/// <summary>
		/// Options is handed to the base adapter and also kept in config, and GetView reads rows by
		/// position from config. The image service is resolved from the MvvmCross container.
		/// </summary>
		public ActionSheetListAdapter(Context context, int resource, int textViewResourceId, ActionSheetConfig config) : base(context, resource, textViewResourceId, config.Options)
		{
			this.config = config;
			imageService = Mvx.IoCProvider.Resolve<IImageService>();
		}

		public override View GetView(int position, View convertView, ViewGroup parent)
		{
			var view = base.GetView(position, convertView, parent);
			var textView = view.FindViewById<TextView>(Android.Resource.Id.Text1);

			// The row text comes from the option itself, whatever text the base adapter placed
			// there.
			var option = config.Options.ElementAt(position);
			textView.Text = option.Text;

			if (option.ItemIcon != null)
			{
				// The SVG result is cast to a Bitmap, so a non-bitmap result becomes null.
				using var bitmap = imageService.GetImageFromSvgResource(option.ItemIcon) as Android.Graphics.Bitmap;
				using var drawable = new BitmapDrawable(Context.Resources, bitmap);
				textView.SetCompoundDrawablesWithIntrinsicBounds(
					drawable,
					null,
					null,
					null);
			}
			else
			{
				// A recycled row may still show the icon of another option.
				textView.SetCompoundDrawablesWithIntrinsicBounds(null, null, null, null);
			}

			if (AddMarginForImage)
			{
				// Converts 10 dp to pixels with rounding: at density 2.0, 10 × 2.0 + 0.5 = 20.5,
				// which truncates to 20 px.
				int paddingDp = (int)(10f * parent.Context.Resources.DisplayMetrics.Density + 0.5f);
				textView.CompoundDrawablePadding = paddingDp;
			}

			return view;
		}
    }
}
