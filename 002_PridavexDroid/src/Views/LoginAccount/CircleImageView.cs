/*
 * An Android image view that shows an image from a string. When the string starts with "http",
 * Glide loads it, crops it to a circle and rings it with a 2 dp white border. Any other string is
 * passed, with the view's size, to an IImageService resolved from MvvmCross, and the bitmap it
 * returns is set on the view. Setting ImageUrl starts the load.
 */
using Android.Content;
using Android.Graphics;
using Android.Util;
using Bumptech.Glide;
using Bumptech.Glide.Load.Resource.Bitmap;
using System;
using Pridavex.Core.Services.Interfaces;
using Pridavex.Droid.Infrastructure;
using Pridavex.Droid.CustomUI;
using Android.Runtime;
using MvvmCross;

namespace Pridavex.Droid.Views.LoginAccount
{
    /// <summary>
    /// Exposes the class to Java under this name, so layouts can refer to it as
    /// pridavex.CircleImageView.
    /// </summary>
    [Register("pridavex.CircleImageView")]
    public class CircleImageView : ImageViewX
    {
        public CircleImageView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) {}

        public CircleImageView(Context context, IAttributeSet attrs) : base(context, attrs) { }

        public CircleImageView(Context context) : base(context) { }

        public CircleImageView(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle) { }

        private string imageUrl;
        public string ImageUrl
        {
            get => imageUrl;
            set
            {
                imageUrl = value;
                // A null or empty value is stored, but the view keeps whatever image it showed
                // before.
                if (string.IsNullOrEmpty(imageUrl)) 
                    return;

                // This is a prefix test, so https addresses take this branch too.
                if (imageUrl.StartsWith("http", StringComparison.InvariantCulture))
                {
                    // The pixel width is truncated to an int; at a density of 3 this gives 6 px.
                    var borderWidth = (int)DimensionHelper.DpToPixels(2);
                    Glide.With(Context)
                        .Load(imageUrl)
                        .Apply(Bumptech.Glide.Request.RequestOptions.BitmapTransform(new CircleCropBordered(borderWidth, Android.Graphics.Color.White)))
                        .Into(this);
                }
                else
                {
                    //If image is not in http, then it probably comes as a resource URL from Core.
                    if (Mvx.IoCProvider.TryResolve(out IImageService service))
                    {
                        // Deferred with Post so Width and Height are read when the queued action
                        // runs on the UI thread rather than at assignment, when the view may not
                        // be measured yet and both can still be 0. The path is the one set now,
                        // whatever ImageUrl holds when the action runs.
                        var svgPath = imageUrl;
                        Post(() =>
                        {
                            // The result is cast with as, so a return that is not an Android
                            // Bitmap reaches SetImageBitmap as null.
                            using (var image = service.GetImageFromSvgResource(svgPath, Width, Height) as Android.Graphics.Bitmap)
                            {
                                SetImageBitmap(image);
                            }
                        });
                    }
                }
            }
        }

        private class CircleCropBordered : CircleCrop
        {
            private readonly int borderWidth;
            private readonly Android.Graphics.Color borderColor;

            public CircleCropBordered(int borderWidth, Android.Graphics.Color borderColor)
            {
                this.borderWidth = borderWidth;
                this.borderColor = borderColor;
            }

            /// <summary>
            /// Glide's circle crop makes the circular bitmap at outWidth by outHeight, and the
            /// bordered copy is returned in its place.
            /// </summary>
            protected override Bitmap Transform(Bumptech.Glide.Load.Engine.BitmapRecycle.IBitmapPool pool, Bitmap toTransform, int outWidth, int outHeight)
            {
                using (var circularBitmap = base.Transform(pool, toTransform, outWidth, outHeight))
                {
                    return AddBorderToCircularBitmap(circularBitmap);
                }
            }

            /// <summary>
            /// The source's width sets both sides, so the circle is assumed to be square. With a
            /// 100 px source and a 6 px border, the canvas is 112 by 112 and the source is drawn at
            /// (6, 6). The circle is centred at 56 with radius 53, so its 6 px stroke covers 50 to
            /// 56 from the centre and reaches the canvas edge.
            /// </summary>
            private Bitmap AddBorderToCircularBitmap(Bitmap sourceBitmap)
            {
                // Create new bitmap with padding
                int size = sourceBitmap.Width + (borderWidth * 2);
                var borderedBitmap = Bitmap.CreateBitmap(size, size, Bitmap.Config.Argb8888);
                Canvas canvas = new Canvas(borderedBitmap);

                // Draw original bitmap in center
                canvas.DrawBitmap(sourceBitmap, borderWidth, borderWidth, null);

                // Draw border
                Paint borderPaint = new Paint
                {
                    Color = borderColor
                };
                borderPaint.SetStyle(Paint.Style.Stroke);
                borderPaint.StrokeWidth = borderWidth;
                borderPaint.AntiAlias = true;
                canvas.DrawCircle(canvas.Width / 2f, canvas.Width / 2f, canvas.Width / 2f - borderWidth / 2f, borderPaint);
                // The pixels are already copied into borderedBitmap, so the source can be recycled
                // here.
                sourceBitmap.Recycle();
                return borderedBitmap;
            }
        }
    }
}
