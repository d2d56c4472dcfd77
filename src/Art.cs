/*
 * Draws the app's vector artwork as WPF Image controls: stroked icons looked up by key, a
 * landscape placeholder, the logo, account badges, file and folder tiles, and a storage
 * illustration. Each public method hands a painting callback to Draw, which records it into a
 * frozen DrawingImage on a fixed design canvas and scales that to the requested size. Shapes come
 * from path-markup strings that Geom parses once and caches, and colours go through B. Storage
 * also reads Dark, so its grid colour depends on that flag at the moment of the call.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using static dramelio.Ui;

namespace dramelio
{
    internal static class Art
    {
        /// <summary>
        /// Path markup for the stroked icons, all drawn in a 24×24 coordinate space to match the
        /// canvas that Icon passes to Draw. Icon falls back to the "file" entry for an unknown key,
        /// so that key must stay in this table.
        /// </summary>
        private static readonly Dictionary<string, string> Icons = new()
        {
            ["star"] = "M12,3 L14.9,8.9 21.5,9.8 16.8,14.4 17.9,21 12,17.9 6.1,21 7.2,14.4 2.5,9.8 9.1,8.9 Z",
            ["tag"] = "M3,4 H12 L21,13 13,21 3,11 Z M7,8 H7.4", ["trash"] = "M4,7 H20 M9,7 V4 H15 V7 M6,7 L7,20 H17 L18,7 M10,10 V17 M14,10 V17",
            ["filter"] = "M3,6 H21 M6,12 H18 M9,18 H15", ["film"] = "M3,5 H21 V19 H3 Z M7,5 V19 M17,5 V19 M3,10 H7 M17,10 H21 M3,14 H7 M17,14 H21", ["pin"] = "M8,4 H17 L16,10 19,14 H5 L9,10 Z M12,14 V21", ["home"] = "M3,10.5 L12,3 21,10.5 M5.5,9.5 V20 H10 V14 H14 V20 H18.5 V9.5",
            ["folder"] = "M3,7 Q3,5 5,5 H10 L12.5,7.5 H19 Q21,7.5 21,9.5 V18 Q21,20 19,20 H5 Q3,20 3,18 Z", ["recent"] = "M4,8 A8.5,8.5 0 1 1 3.7,15 M3,4.5 V9 H7.5 M12,7 V12 L15.5,14", ["cloud"] = "M7,18 H17 A4.5,4.5 0 0 0 18,9.1 A6.1,6.1 0 0 0 6.4,9.6 A4.2,4.2 0 0 0 7,18 Z",
            ["tasks"] = "M7,4 V19 M3.5,8 L7,4 10.5,8 M17,20 V5 M13.5,16 L17,20 20.5,16", ["mount"] = "M3,13 L5.6,5.5 H18.4 L21,13 V18 Q21,19 20,19 H4 Q3,19 3,18 Z M3.5,13 H20.5 M15,16 H17.8", ["backup"] = "M12,3 L20,6 V11 C20,16 16.5,19.7 12,21 C7.5,19.7 4,16 4,11 V6 Z M8.5,11.8 L11,14.3 15.8,9.6",
            ["settings"] = "M9.5,4 L10.1,2.8 H13.9 L14.5,5 16,5.8 18.1,5.3 20.2,8.5 18.7,10.1 V12.4 L20.3,14.2 18.5,17.7 16.2,17.2 14.5,18.2 13.9,20.4 H10.1 L9.5,18.3 7.8,17.3 5.7,17.8 3.7,14.4 5.2,12.7 V10.5 L3.7,8.8 5.7,5.4 7.8,5.8 Z M15,11.6 A3,3 0 1 1 9,11.6 A3,3 0 1 1 15,11.6", ["search"] = "M16.8,10.3 A6.5,6.5 0 1 1 3.8,10.3 A6.5,6.5 0 1 1 16.8,10.3 M15.2,15.2 L20.5,20.5",
            ["plus"] = "M12,5 V19 M5,12 H19", ["right"] = "M9,6 L15,12 9,18", ["down"] = "M6,9 L12,15 18,9", ["arrow"] = "M4,12 H20 M14,6 L20,12 14,18", ["back"] = "M20,12 H4 M10,6 L4,12 10,18", ["forward"] = "M4,12 H20 M14,6 L20,12 14,18", ["up"] = "M12,19 V5 M5,12 L12,5 19,12",
            ["upload"] = "M12,16 V4 M7,9 L12,4 17,9 M4,15 V20 H20 V15", ["download"] = "M12,4 V16 M7,11 L12,16 17,11 M4,17 V20 H20 V17", ["copy"] = "M9,8 H20 V20 H9 Z M6,16 H4 V4 H16 V6", ["move"] = "M4,5 H14 V8 M4,5 V19 H14 V16 M9,12 H21 M17,8 L21,12 17,16", ["list"] = "M8,6 H21 M8,12 H21 M8,18 H21 M3,6 H3.8 M3,12 H3.8 M3,18 H3.8", ["grid"] = "M3.8,3.8 H10 V10 H3.8 Z M14,3.8 H20.2 V10 H14 Z M3.8,14 H10 V20.2 H3.8 Z M14,14 H20.2 V20.2 H14 Z", ["info"] = "M21,12 A9,9 0 1 1 3,12 A9,9 0 1 1 21,12 M12,11 V16 M12,7.6 V7.9",
            ["pane"] = "M3,5 H21 V19 H3 Z M15,5 V19", ["tree"] = "M4,5 H9 V9 H4 Z M6.5,9 V17 H12 M12,15 H19 V20 H12 Z M7,11.5 H14", ["more"] = "M4.1,12 A1,1 0 1 1 6.1,12 A1,1 0 1 1 4.1,12 M11,12 A1,1 0 1 1 13,12 A1,1 0 1 1 11,12 M18,12 A1,1 0 1 1 20,12 A1,1 0 1 1 18,12", ["sort"] = "M5,5 V19 M2.5,8 L5,5 7.5,8 M10,7 H21 M10,12 H18 M10,17 H15",
            ["rename"] = "M4,16.5 L15.5,5 19,8.5 7.5,20 H4 Z M13.5,7 L17,10.5", ["pause"] = "M8,5 V19 M16,5 V19", ["play"] = "M7,4 L19,12 7,20 Z", ["retry"] = "M4.2,9 A8,8 0 1 1 4.4,16 M3,4 V10 H9", ["check"] = "M4,12.5 L9.2,17.5 20,6.5", ["close"] = "M6,6 L18,18 M18,6 L6,18", ["min"] = "M5,12 H19", ["max"] = "M5,5 H19 V19 H5 Z", ["restore"] = "M5,8 H16 V19 H5 Z M8,5 H19 V16",
            ["server"] = "M4,4 H20 V10 H4 Z M4,14 H20 V20 H4 Z M7,7 H8 M7,17 H8", ["screen"] = "M3,4.5 H21 V16 H3 Z M12,16 V20 M8,20 H16", ["history"] = "M4,6 H20 M4,12 H16 M4,18 H18", ["calendar"] = "M4,6 H20 V20 H4 Z M4,10 H20 M8,3 V8 M16,3 V8", ["link"] = "M9,15 L15,9 M8,13 L6.5,14.5 A3.2,3.2 0 0 0 11,19 L14,16 M16,11 L17.5,9.5 A3.2,3.2 0 0 0 13,5 L10,8",
            ["storage"] = "M4,8 L12,4 20,8 12,12 Z M4,12 L12,16 20,12 M4,16 L12,20 20,16", ["warn"] = "M12,3 L22,20 H2 Z M12,8 V13 M12,16 V16.5", ["file"] = "M5,3 H14 L19,8 V21 H5 Z M14,3 V8 H19 M8,12 H16 M8,16 H14", ["key"] = "M13,10 A4.6,4.6 0 1 1 17.5,14 L15,16 H12 V19 H9 V21 H5 V17 Z", ["clock"] = "M21,12 A9,9 0 1 1 3,12 A9,9 0 1 1 21,12 M12,6.8 V12 L15.7,14.5", ["menu"] = "M4,6 H20 M4,12 H20 M4,18 H20", ["person"] = "M16,8 A4,4 0 1 1 8,8 A4,4 0 1 1 16,8 M4,20 C4.3,11.8 19.7,11.8 20,20 Z", ["crown"] = "M3,7 L8,11 12,4 16,11 21,7 19,17 H5 Z M6,20 H18",
            ["pulse"] = "M2,13 H6 L9,6 13,18 16,11 H22", ["log"] = "M5,3 H19 V21 H5 Z M8,8 H15 M8,12 H16 M8,16 H13", ["wallet"] = "M3,7 L16,4 V7 M4,7 H20 V19 H4 Z M20,11 H16 Q14,11 14,13 Q14,15 16,15 H20", ["terminal"] = "M3,4.5 H21 V19.5 H3 Z M6.5,9 L9.5,12 6.5,15 M12,15 H17", ["globe"] = "M21,12 A9,9 0 1 1 3,12 A9,9 0 1 1 21,12 M3,12 H21 M12,3 C6.5,8 6.5,16 12,21 C17.5,16 17.5,8 12,3", ["hook"] = "M7,5 A2,2 0 1 1 3,5 A2,2 0 1 1 7,5 M5,7 V14 Q5,18 9,18 H18 M15,14 L19,18 15,21", ["mail"] = "M3,5.5 H21 V18.5 H3 Z M3.5,6 L12,13 20.5,6", ["eye"] = "M2,12 Q12,-1 22,12 Q12,25 2,12 Z M15,12 A3,3 0 1 1 9,12 A3,3 0 1 1 15,12" };
        /// <summary>
        /// Cache of parsed geometries, keyed by the path string itself rather than by icon name, so
        /// it also holds the inline paths used by the other drawing methods. Entries are never
        /// removed.
        /// </summary>
        private static readonly Dictionary<string, Geometry> Geometries = new();

        /// <summary>
        /// Parses a path string only on its first use and freezes the result, so later draws reuse
        /// one read-only Geometry instead of parsing again.
        /// </summary>
        private static Geometry Geom(string s)
        {
            if (!Geometries.TryGetValue(s, out var geometry)) { geometry = Geometry.Parse(s); geometry.Freeze(); Geometries[s] = geometry; }
            return geometry;
        }

        /// <summary>
        /// Short alias used throughout the drawing code. Blend casts its result to SolidColorBrush,
        /// so any colour passed to Blend must resolve to a solid brush or the cast throws.
        /// </summary>
        private static Brush B(string c) => BrushOf(c);
        /// <summary>
        /// Rounded caps and joins keep the ends and corners of strokes soft at small sizes.
        /// </summary>
        private static Pen Pen(Brush b, double width) => new Pen(b, width) { StartLineCap = PenLineCap.Round, EndLineCap = PenLineCap.Round, LineJoin = PenLineJoin.Round };

        /// <summary>
        /// Builds a two-stop gradient from the colours of two solid brushes; the angle is in
        /// degrees and defaults to 45.
        /// </summary>
        private static LinearGradientBrush Blend(string a, string b, double angle = 45) => new LinearGradientBrush(((SolidColorBrush)B(a)).Color, ((SolidColorBrush)B(b)).Color, angle);

        /// <summary>
        /// Records painter into a DrawingGroup on a w×h design canvas and wraps it in a frozen
        /// DrawingImage. The Image is size wide and keeps the canvas aspect ratio, so Landscape's
        /// 160×72 canvas at width 320 gives a 320×144 image, and Icon's 24×24 canvas at size 16
        /// gives 16×16.
        /// </summary>
        private static Image Draw(double w, double h, double size, Action<DrawingContext> painter)
        {
            var group = new DrawingGroup();
            using (var d = group.Open())
            {
                // A DrawingImage takes its extent from the bounds of what is drawn. This
                // transparent full-canvas rectangle fixes those bounds to the whole canvas, so
                // shapes keep their position and padding instead of being cropped to their own
                // extent and stretched.
                d.DrawRectangle(Brushes.Transparent, null, new Rect(0, 0, w, h));
                painter(d);
            }
            var image = new DrawingImage(group); image.Freeze();
            return new Image { Source = image, Width = size, Height = size * h / w, Stretch = Stretch.Uniform, VerticalAlignment = VerticalAlignment.Center };
        }

        /// <summary>
        /// Every inline path goes through Geom, so each distinct string is parsed only once.
        /// </summary>
        private static void Shape(DrawingContext d, string path, Brush fill, Pen pen = null) => d.DrawGeometry(fill, pen, Geom(path));

        /// <summary>
        /// Draws the icon outline only, with no fill. The stroke width of 1.65 is in 24-unit canvas
        /// space and scales with size.
        /// </summary>
        public static Image Icon(string key, double size, string color)
        {
            return Draw(24, 24, size, d =>
            {
                Shape(d, Icons.ContainsKey(key) ? Icons[key] : Icons["file"], null, Pen(B(color), 1.65));
            });
        }

        /// <summary>
        /// hue is used both as a colour key of its own and as the prefix of the "Soft" key used for
        /// the background. The far range takes one of three tints, and any hue other than Teal or
        /// Violet gets the third.
        /// </summary>
        public static Image Landscape(string hue, double width)
        {
            return Draw(160, 72, width, d =>
            {
                d.DrawRectangle(B(hue + "Soft"), null, new Rect(0, 0, 160, 72));
                d.DrawEllipse(B(hue == "Violet" ? "#F5D59A" : "#FFF0B6"), null, new Point(121, 21), 10, 10);
                Shape(d, "M0,51 L32,26 53,42 78,20 114,48 139,31 160,46 V72 H0 Z", B(hue == "Teal" ? "#86BFBE" : hue == "Violet" ? "#ADA3CC" : "#93B3E0"), null);
                Shape(d, "M0,55 L43,42 73,58 114,39 160,55 V72 H0 Z", B(hue), null);
            });
        }

        /// <summary>
        /// Rounded square with a gradient, overlaid with white strokes, on a 36×36 canvas.
        /// </summary>
        public static Image Logo(double size)
        {
            return Draw(36, 36, size, d =>
            {
                d.DrawRoundedRectangle(Blend("#2277E6", "#174EB6", 70), null, new Rect(1, 1, 34, 34), 8, 8);
                Shape(d, "M8,10 H19 M8,18 H14 M8,26 H12", null, Pen(Brushes.White, 2.8));
                Shape(d, "M18,15 L27,26 M28,14 L18,26", null, Pen(Brushes.White, 2.8));
            });
        }

        /// <summary>
        /// Picks a light and dark pair per hue, with any unlisted hue using the blue pair. Only
        /// Violet and Teal have their own shapes; Gold and every other hue share the last shape and
        /// differ from it only in colour.
        /// </summary>
        public static Image Account(string hue, double size)
        {
            var light = hue == "Teal" ? "#59D4C4" : hue == "Violet" ? "#B99AF4" : hue == "Gold" ? "#E6B958" : "#6EB6FF";
            var dark = hue == "Teal" ? "#087B86" : hue == "Violet" ? "#6D49B0" : hue == "Gold" ? "#9C650F" : "#235FC8";
            return Draw(42, 42, size, d =>
            {
                d.DrawRoundedRectangle(B(hue + "Soft"), null, new Rect(1, 1, 40, 40), 9, 9);
                if (hue == "Violet")
                {
                    Shape(d, "M7,23 L20,16 Q21,15 23,16 L35,22 22,29 Z", Blend(light, dark), null);
                    Shape(d, "M7,25 L21,31 35,24 V27 L22,34 7,28 Z", B(dark), null);
                    Shape(d, "M9,18 L20,12 Q21,11 23,12 L33,17.5 21,24 Z", Blend("#DFCEFF", dark), null);
                }
                else if (hue == "Teal")
                {
                    Shape(d, "M7,23 C7,20 9,17 13,17 C15,11 20,10 24,12 C27,13 28,16 28,18 C32,18 35,21 35,25 Q35,29 30,29 H12 Q7,29 7,23 Z", Blend(light, dark), null);
                    Shape(d, "M7.5,23 C12,23 14,20 18,20 C22,20 24,25 29,25 H34 Q33,29 29,29 H12 Q7.5,29 7.5,25 Z", B(dark), null);
                }
                else
                {
                    Shape(d, "M7,23 C7,19.5 9.8,17 13.2,16.8 C14.5,11.8 18.7,9.8 23,11 C27,12 29,15 29,18 C33,18.5 35,21 35,24.7 Q35,30 29.5,30 H12.8 Q7,30 7,24 Z", Blend(light, dark), null);
                    Shape(d, "M14,22 L20.8,25.2 28,21.8", null, Pen(B("#EDF8FF"), 1.65));
                }
            });
        }

        /// <summary>
        /// Folders return early with a two-layer tile. For files, the extension chooses a gradient
        /// pair and a white mark inside a document outline. The comparisons are exact and
        /// case-sensitive, so an extension not listed keeps the default slate colours and text-line
        /// mark.
        /// </summary>
        public static Image File(Entry file, double size = 31)
        {
            if (file.IsFolder)
                return Draw(36, 36, size, d =>
                {
                    Shape(d, "M3,10 Q3,8 5,8 H15 L18,11 H31 Q33,11 33,14 V27 Q33,29 30,29 H6 Q3,29 3,26 Z", Blend("#F8C665", "#BE8129"), null);
                    Shape(d, "M3,15 Q3,13 5.5,13 H30 Q33,13 33,15.5 V27 Q33,29 30,29 H6 Q3,29 3,26 Z", Blend("#FFDE83", "#EEAC3B"), null);
                });
            var fileType = file.Extension;
            var top = "#7F9DC2"; var bottom = "#4B657F"; var mark = "M11,19 H25 M11,23 H22 M11,27 H19";
            if (fileType == "PDF") { top = "#F18C77"; bottom = "#C25047"; mark = "M11,25 C16,23 17,15 17,14 C17,20 21,22 25,23 C20,22 16,22 11,25 Z"; }
            else if (fileType == "XLSX" || fileType == "CSV") { top = "#68B59A"; bottom = "#257F64"; mark = "M11,17 H25 V26 H11 Z M11,21.5 H25 M17.5,17 V26"; }
            else if (fileType == "MP4" || fileType == "MOV") { top = "#B18EDC"; bottom = "#7853AE"; mark = "M15,16.5 L23,21.5 15,26.5 Z"; }
            else if (fileType == "AI" || fileType == "ZIP") { top = "#E9B875"; bottom = "#AB752E"; mark = fileType == "AI" ? "M12,25 L16,16.5 20,25 M14,22 H18 M23,19 V25" : "M17,14 H20 M15,17 H18 M17,20 H20 M15,23 H18 M16,26 H20"; }
            else if (fileType == "JPG" || fileType == "PNG") { top = "#71B9BC"; bottom = "#39838D"; mark = "M10,25 L15,19 19,23 22,20 26,25 Z"; }
            else if (fileType == "WAV" || fileType == "MP3") { top = "#C28AB9"; bottom = "#8E568E"; mark = "M11,20 V24 M15,17 V26 M19,15 V28 M23,18 V25"; }
            return Draw(36, 36, size, d =>
            {
                Shape(d, "M8,3 H21 L29,11 V30 Q29,33 26,33 H8 Q6,33 6,30 V6 Q6,3 8,3 Z", Blend(top, bottom, 65), null);
                // The colour string carries an alpha byte, so the folded corner is drawn
                // translucent over the page gradient.
                Shape(d, "M21,3 L29,11 H23 Q21,11 21,9 Z", B("#A8FFFFFF"), null);
                Shape(d, mark, null, Pen(B("#FFFFFF"), 1.45));
            });
        }

        /// <summary>
        /// Isometric illustration on a 280×172 canvas. The push and pop calls must stay balanced:
        /// the clip pushed first is popped by the last call in the callback, and each transform is
        /// popped right after the shapes it applies to.
        /// </summary>
        public static Image Storage(double width)
        {
            return Draw(280, 172, width, d =>
            {
                // Clips to the canvas so the long diagonal grid lines do not widen the drawing
                // bounds beyond the transparent base rectangle.
                var clip = new RectangleGeometry(new Rect(0, 0, 280, 172)); d.PushClip(clip);
                var grid = Pen(B(Dark ? "#2C81ACD8" : "#39FFFFFF"), .8);
                for (var i = -4; i < 12; i++) { d.DrawLine(grid, new Point(i * 33, 0), new Point(i * 33 + 330, 172)); d.DrawLine(grid, new Point(i * 33, 0), new Point(i * 33 - 330, 172)); }
                var glow = new RadialGradientBrush(((SolidColorBrush)B("#44517CC5")).Color, Colors.Transparent);
                d.DrawEllipse(glow, null, new Point(160, 140), 86, 21);
                // Draws one layer of the stack shifted down by y. Its own push is popped before it
                // returns, so it can be called any number of times.
                Action<double, string, string, string, string> disk = (y, back, front, light, edge) =>
                {
                    d.PushTransform(new TranslateTransform(0, y));
                    Shape(d, "M63,61 L140,23 Q146,20 152,23 L229,59 V69 Q229,73 224,75 L153,111 Q148,114 142,112 L67,77 Q63,75 63,71 Z", Blend(front, back, 18), null);
                    Shape(d, "M66,58 L140,22 Q146,19 152,22 L226,56 Q232,59 225,63 L153,99 Q148,101 142,99 L67,65 Q59,61 66,58 Z", Blend(light, back, 49), Pen(B(edge), 1));
                    Shape(d, "M70,65 L143,99 Q148,101 153,98 L223,64", null, Pen(B("#A8E9FAFF"), 1.15));
                    Shape(d, "M190,87 L200,82", null, Pen(B("#ACF7FD"), 2)); Shape(d, "M205,79.5 L208,78", null, Pen(B("#F1FFFF"), 2));
                    d.Pop();
                };
                // Painted from the lowest layer at y=42 up to y=2, so each later, higher layer
                // overlaps the one beneath it.
                disk(42, "#6693E9", "#2C55AA", "#B5DFFF", "#ABC9FF"); disk(22, "#598CDF", "#396DBF", "#B1DAFC", "#A7D1FF"); disk(2, "#7EB0FA", "#4A80D4", "#D9F3FF", "#E2F5FF");
                // The matrix skews and flattens the shape to match the layers' angle; its
                // translation places it above the top layer.
                d.PushTransform(new MatrixTransform(1.02, -.5, .92, .45, 102, 65)); Shape(d, "M4,18 C4,11 9,7 15,7 C18,-3 31,-6 38,2 C40,4 41,6 41,8 C48,8 53,13 53,19 C53,25 49,28 43,28 H13 C8,28 4,24 4,18 Z", Blend("#EDF9FF", "#ADD6FF", 85), Pen(B("#689FE1"), 1.6)); d.Pop();
                Shape(d, "M43,86 L58,78 M226,98 L241,91 255,98", null, Pen(B("#8BB8E8"), 1));
                d.DrawEllipse(B("#BFDDF9"), Pen(B("#74ACDD"), .8), new Point(41, 87), 2.4, 2.4); d.DrawEllipse(B("#DCEFFD"), Pen(B("#76A9DB"), .8), new Point(256, 98.5), 2.4, 2.4); d.Pop();
            });
        }
    }
}
