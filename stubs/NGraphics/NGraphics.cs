// Stand-in for NGraphics: reads an SVG's size and draws nothing.
using System.Globalization;
using System.Xml.Linq;

namespace NGraphics
{
    public struct Size
    {
        public Size(double width, double height)
        {
            Width = width;
            Height = height;
        }

        public double Width { get; set; }
        public double Height { get; set; }
    }

    public interface ICanvas
    {
    }

    public interface IImage
    {
        Size Size { get; }
    }

    public interface IImageCanvas : ICanvas
    {
        IImage GetImage();
    }

    public interface IPlatform
    {
        IImageCanvas CreateImageCanvas(Size size, double scale = 1.0);
    }

    public class Graphic
    {
        public Size Size { get; set; }

        /// <summary>
        /// The size comes from the width and height attributes, else from the view box.
        /// </summary>
        public static Graphic LoadSvg(TextReader reader)
        {
            var root = XDocument.Load(reader).Root;
            var viewBox = ((string)root?.Attribute("viewBox"))?.Split(new[] { ' ', ',' }, StringSplitOptions.RemoveEmptyEntries);
            var width = Length((string)root?.Attribute("width")) ?? Length(viewBox?.ElementAtOrDefault(2)) ?? 0;
            var height = Length((string)root?.Attribute("height")) ?? Length(viewBox?.ElementAtOrDefault(3)) ?? 0;
            return new Graphic { Size = new Size(width, height) };
        }

        /// <summary>
        /// This body is empty in the stub, so nothing reaches the canvas, whereas NGraphics draws
        /// the graphic's elements onto it.
        /// </summary>
        public void Draw(ICanvas canvas)
        {
        }

        private static double? Length(string value)
        {
            var number = new string((value ?? string.Empty).TakeWhile(c => char.IsDigit(c) || c == '.').ToArray());
            return double.TryParse(number, NumberStyles.Float, CultureInfo.InvariantCulture, out var length) ? length : null;
        }
    }
}
