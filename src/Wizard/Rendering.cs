using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Linq;
using System.Numerics;
using System.Threading.Tasks;

namespace Wizard
{
    /// <summary>
    /// Renders a size × size grayscale image of an IES light over a 10 m square; subclasses decide
    /// which horizontal angle each pixel column uses.
    /// </summary>
    public abstract class RenderStrategy
    {
        /// <summary>
        /// Side length in meters; one pixel is WALL_SIZE / size.
        /// </summary>
        protected const double WALL_SIZE = 10;
        protected IESData _iesData;
        private static readonly Vector3 DefaultXAxis = new Vector3(1, 0, 0);

        public RenderStrategy(IESData iesData)
        {
            _iesData = iesData;
        }

        /// <summary>
        /// Draws light on a wall in the xy-plane, with the light distance meters in front of the
        /// wall centre.
        /// </summary>
        public Bitmap Render(
            int size, 
            double? horizontalAngle = null, 
            double? distance = null, 
            Vector3 xaxis = default)
        {
            // Vector3 default is the zero vector, which cannot be normalized, so it stands for the
            // x axis.
            xaxis = xaxis == default ? DefaultXAxis : xaxis;
            var renderAttrs = PrepareRenderData(size, xaxis);

            // create and lock the bitmap
            Bitmap result = new Bitmap(size, size, PixelFormat.Format32bppArgb);
            unsafe
            {
                BitmapData bitmapData = null;
                try
                {
                    bitmapData = result.LockBits(
                        new Rectangle(0, 0, result.Width, result.Height),
                        ImageLockMode.WriteOnly,
                        PixelFormat.Format32bppArgb);

                    // pre-store light params
                    // note: these are the IES file coordinates, not the actual coordinates!
                    double[,] candelaArray = ConvertCandelaValuesToArray();
                    // Light sits at the wall centre in x and y; a null distance puts it in the
                    // wall plane.
                    Vector3 lightPoint = new Vector3(
                        (float)(renderAttrs.CenterInMeters),
                        (float)(renderAttrs.CenterInMeters),
                        (float)(distance ?? 0)
                    );
                    
                    // One horizontal angle per pixel column, indexed by x.
                    var horizontalAngles = GetHorizontalAngles(
                        size,
                        horizontalAngle,
                        distance,
                        renderAttrs);

                    // create arrays for calculation results
                    // ray[x, y] is the ray from the light to the xy-plane
                    double[,] lValues = new double[size, renderAttrs.YEnd - renderAttrs.YStart];

                    // collect all candela values for later max calculation
                    List<double[]> candelaValuesAll = new List<double[]>(size);

                    // step 1: calculate L-Values
                    Parallel.For(0, size, x =>
                    {
                        // Each column has one horizontal angle, so its vertical profile is
                        // interpolated once and reused for every row.
                        double currentHorAngle = horizontalAngles[x];

                        // interpolate candela values for current horizontal angle
                        double[] candelaValues = InterpolateCandelaValues(currentHorAngle, candelaArray);
                        // List.Add is not thread-safe. lValues needs no lock because each
                        // iteration writes only its own column. Entry order varies between runs,
                        // but only the maximum is used.
                        lock (candelaValuesAll) // thread safety
                        {
                            candelaValuesAll.Add(candelaValues);
                        }

                        // update light params
                        Func<double, double> candelaInterpolationFunction = CreateInterpolationFunction(candelaValues);

                        // Rows outside YStart..YEnd are never written; row y is stored at y -
                        // YStart and lies y × PixelSize meters up the wall, e.g. row 100 at 0.02 m
                        // pixels is 2 m.
                        for (int y = renderAttrs.YStart; y < renderAttrs.YEnd; y++)
                        {
                            // calculate L-Vektor: from Grasshopper coordinates to IES coordinates!
                            Vector3 rayLXY = new Vector3(
                                (float)renderAttrs.XValues[x],
                                (float)(y * renderAttrs.PixelSize),
                                (float)0) - lightPoint;
                            double squaredDistance = Vector3.Dot(rayLXY, rayLXY);
                            // The 1e-5 floor caps the inverse-square factor at 1e5 for a point at
                            // the light.
                            squaredDistance = Math.Max(squaredDistance, 1e-5); // avoid div/0

                            // calculate light direction vertical angle and candela value
                            Vector3 lightDirR = Vector3.Normalize(rayLXY);
                            // Float rounding can push the dot product of unit vectors slightly
                            // past ±1, where Acos returns NaN.
                            double dot = IESMath.Clamp(Vector3.Dot(lightDirR, renderAttrs.LightYAxis), -1.0f, 1.0f);
                            // vertical angle
                            double lDegree = (Math.Acos(dot) * (180.0 / Math.PI));
                            // Vertical angle from LightYAxis, 0..180 degrees. Angles outside the
                            // file's range take the nearest end value.
                            double lDir = candelaInterpolationFunction(lDegree);

                            // inverse square law decay
                            double lDecay = 1.0 / squaredDistance;

                            // Candela times 1/d², e.g. 1000 cd at 2 m gives 250.
                            lValues[x, y - renderAttrs.YStart] = lDir * lDecay;
                        }
                    });

                    // step 2: find max candela value
                    double lMax = this.FindMaxCandelaValue(candelaValuesAll);

                    // access pixel values via pointer
                    byte* basePtr = (byte*)bitmapData.Scan0;
                    int stride = bitmapData.Stride;

                    // step 3: write to bitmap
                    Parallel.For(0, size, x =>
                    {
                        for (int y = renderAttrs.YStart; y < renderAttrs.YEnd; y++)
                        {
                            if (x == y && x == renderAttrs.CenterInMeters) continue;
                            // Values above lMax become 1 and negatives 0 before scaling to a byte.
                            double intensity = IESMath.Clamp(lValues[x, y - renderAttrs.YStart] / lMax, 0, 1);
                            // Truncates, so 0.5 gives 127.
                            byte color = (byte)(intensity * 255);

                            // Stride can exceed size × 4 because of row padding. 32bpp ARGB is
                            // stored B, G, R, A in memory.
                            byte* pixelPtr = basePtr + y * stride + x * 4;
                            pixelPtr[0] = color; // Blue
                            pixelPtr[1] = color; // Green
                            pixelPtr[2] = color; // Red
                            pixelPtr[3] = 255;   // Alpha
                        }
                    });
                }
                finally
                {
                    // Unlock runs even when rendering throws; bitmapData stays null if LockBits
                    // itself failed.
                    if (bitmapData != null)
                        result.UnlockBits(bitmapData);
                }
            }

            return result;
        }

        // renders IES render as being cast from the light source onto a floor
        public Bitmap RenderOnFloor(
            int size,
            double floorHeight,
            double? horizontalAngle = null,
            double? distance = null,
            Vector3 xaxis = default)
        {
            xaxis = xaxis == default ? DefaultXAxis : xaxis;
            var renderAttrs = PrepareRenderData(size, xaxis);

            // create and lock the bitmap
            Bitmap result = new Bitmap(size, size, PixelFormat.Format32bppArgb);
            unsafe
            {
                BitmapData bitmapData = null;
                try
                {
                    bitmapData = result.LockBits(
                        new Rectangle(0, 0, result.Width, result.Height),
                        ImageLockMode.WriteOnly,
                        PixelFormat.Format32bppArgb);

                    // pre-store light params
                    // note: these are the IES file coordinates, not the actual coordinates!
                    double[,] candelaArray = ConvertCandelaValuesToArray();
                    Vector3 lightPoint = new Vector3(
                        (float)(renderAttrs.CenterInMeters),
                        (float)(renderAttrs.CenterInMeters),
                        (float)(distance ?? 0)
                    );

                    var horizontalAngles = GetHorizontalAngles(
                        size,
                        horizontalAngle,
                        distance,
                        renderAttrs);

                    // create arrays for calculation results
                    // ray[x, y] is the ray from the light to the xy-plane
                    double[,] lValues = new double[size, renderAttrs.YEnd - renderAttrs.YStart];

                    // collect all candela values for later max calculation
                    List<double[]> candelaValuesAll = new List<double[]>(size);

                    // Step 1: Calculate L-Values
                    Parallel.For(0, size, x =>
                    {
                        double currentHorAngle = horizontalAngles[x];

                        // Interpolate candela values for current horizontal angle
                        double[] candelaValues = InterpolateCandelaValues(currentHorAngle, candelaArray);
                        lock (candelaValuesAll) // Thread Safety
                        {
                            candelaValuesAll.Add(candelaValues);
                        }

                        // Create interpolation function for vertical angles
                        Func<double, double> candelaInterpolationFunction = CreateInterpolationFunction(candelaValues);

                        // Floor points are (x, floorHeight, y × PixelSize), so image rows run
                        // along z, and the light sits at z = distance.
                        for (int y = renderAttrs.YStart; y < renderAttrs.YEnd; y++)
                        {
                            // Calculate L-Vektor from the light source to the floor point
                            Vector3 rayLXY = new Vector3(
                                (float)renderAttrs.XValues[x],
                                (float)floorHeight,
                                (float)(y * renderAttrs.PixelSize)) - lightPoint;

                            // Debugging
                            Console.WriteLine($"Ray at x={x}, y={y}: rayLXY={rayLXY}, LightPoint={lightPoint}");

                            double squaredDistance = Vector3.Dot(rayLXY, rayLXY);
                            squaredDistance = Math.Max(squaredDistance, 1e-5); // Avoid div/0

                            // Calculate light direction vertical angle and candela value
                            Vector3 lightDirR = Vector3.Normalize(rayLXY);
                            // Same +Y axis that PrepareRenderData puts into LightYAxis.
                            Vector3 floorNormal = new Vector3(0, 1, 0); // Floor normal points up
                            double dot = IESMath.Clamp(Vector3.Dot(lightDirR, floorNormal), -1.0f, 1.0f);

                            // Vertical angle
                            double lDegree = (Math.Acos(dot) * (180.0 / Math.PI));
                            Console.WriteLine($"Vertical Angle: {lDegree}, DotProduct={dot}");

                            double lDir = candelaInterpolationFunction(lDegree);

                            // Inverse square law decay
                            double lDecay = 1.0 / squaredDistance;

                            // Debugging
                            Console.WriteLine($"lDir={lDir}, DecayValue={lDecay}");

                            // Normalisation and pixel layout below match Render.
                            lValues[x, y - renderAttrs.YStart] = lDir * lDecay;
                        }
                    });

                    // Step 2: Find max candela value
                    double lMax = this.FindMaxCandelaValue(candelaValuesAll);

                    // Access pixel values via pointer
                    byte* basePtr = (byte*)bitmapData.Scan0;
                    int stride = bitmapData.Stride;

                    // Step 3: Write to bitmap
                    Parallel.For(0, size, x =>
                    {
                        for (int y = renderAttrs.YStart; y < renderAttrs.YEnd; y++)
                        {
                            if (x == y && x == renderAttrs.CenterInMeters) continue;

                            double intensity = IESMath.Clamp(lValues[x, y - renderAttrs.YStart] / lMax, 0, 1);
                            byte color = (byte)(intensity * 255);

                            byte* pixelPtr = basePtr + y * stride + x * 4;
                            pixelPtr[0] = color; // Blue
                            pixelPtr[1] = color; // Green
                            pixelPtr[2] = color; // Red
                            pixelPtr[3] = 255;   // Alpha
                        }
                    });
                }
                finally
                {
                    if (bitmapData != null)
                        result.UnlockBits(bitmapData);
                }
            }

            return result;
        }

        // create candela values 2D-array with them being accessible in the [x, y] format
        private double[,] ConvertCandelaValuesToArray()
        {
            int numAngles = _iesData.HorizontalAngles.Count;
            int numVerticalAngles = _iesData.VerticalAngles.Count;

            // Indexed [vertical, horizontal], so GetRow(j) gives one vertical angle across all
            // horizontal angles. For example, 37 vertical and 5 horizontal angles give a 37 × 5
            // array.
            double[,] candelaArray = new double[numVerticalAngles, numAngles];

            for (int i = 0; i < numAngles; i++)
            {
                for (int j = 0; j < numVerticalAngles; j++)
                {
                    // Keys are the parsed horizontal angles, so the lookup needs the exact same
                    // double values.
                    candelaArray[j, i] = _iesData.CandelaValues[_iesData.HorizontalAngles[i]][j];
                }
            }

            return candelaArray;
        }

        // Interpolates candela values for a given horizontal angle
        private double[] InterpolateCandelaValues(double alpha, double[,] candelaArray)
        {
            // One entry per vertical angle, each interpolated across horizontal angles at alpha.
            double[] candelaValues = new double[candelaArray.GetLength(0)];
            for (int i = 0; i < candelaArray.GetLength(0); i++)
            {
                candelaValues[i] = InterpolateLinear(
                    _iesData.HorizontalAngles.ToArray(),
                    candelaArray.GetRow(i),
                    alpha); // horizontal angle in degree
            }

            return candelaValues;
        }

        // create inerpolation function for given candela values
        // the created function then works with vertical angles in °
        private Func<double, double> CreateInterpolationFunction(double[] candelaValues)
        {
            // returns interpolated value based on vertical angle in degree
            return verticalAngle =>
            {
                // Interpolate candela values for a given vertical angle
                return InterpolateLinear(
                    _iesData.VerticalAngles.ToArray(),
                    candelaValues,
                    verticalAngle
                );
            };
        }

        // interpolate linear, used for horizontal and vertical interpolation, input value x is alpha in degree
        private double InterpolateLinear(double[] xValues, double[] yValues, double x)
        {
            // find index, where xValue <= x
            int index = Array.BinarySearch(xValues, x);
            // BinarySearch needs ascending xValues, which the parser enforces. A miss returns the
            // complement of the first larger index.
            if (index < 0) index = ~index; // next bigger index, if not found

            // At or below the first angle the first value is used; there is no extrapolation.
            if (index == 0) return yValues[0]; // smallest value
            // Above the last angle the last value is used.
            if (index >= xValues.Length) return yValues[yValues.Length - 1]; // biggest value

            // get first- and last-value for interpolation
            double x1 = xValues[index - 1];
            // An exact match at index > 0 gives fac 1 and returns y2.
            double x2 = xValues[index];
            double y1 = yValues[index - 1];
            double y2 = yValues[index];

            // linear interpolation: f(x) = y1 + (y2 - y1) * fac
            double fac = (x - x1) / (x2 - x1);
            // e.g. xs {0, 10, 20}, ys {100, 50, 0}, x = 15 gives index 2, fac 0.5 and result 25.
            // x2 - x1 is nonzero for strictly ascending angles.
            return y1 + (y2 - y1) * fac;
        }

        // find max candela value
        private double FindMaxCandelaValue(List<double[]> candelaValuesAll)
        {
            // An empty list returns double.MinValue. Values are interpolations, so the result
            // never exceeds the file's largest candela.
            double max = double.MinValue;
            foreach (var candelaValues in candelaValuesAll)
            {
                foreach (var value in candelaValues)
                {
                    max = Math.Max(max, value);
                }
            }
            return max;
        }

        /// <summary>
        /// Must return at least size angles in degrees, one per pixel column x.
        /// </summary>
        protected abstract double[] GetHorizontalAngles(
            int size, 
            double? horizontalAngle,
            double? distance,
            RenderAttributes renderAttrs);

        // Creates array of x values for col in pixel,
        // and lists for the borders of the light, so we know, where the wall is empty
        protected RenderAttributes PrepareRenderData(int size, Vector3 xaxis)
        {
            // e.g. size 500 gives center 250, pixelSize 0.02 m and centerInMeters 5.0 m.
            int center = size / 2;
            double pixelSize = WALL_SIZE / size;
            // coordinate center of the wall in meters
            double centerInMeters = center * pixelSize;
            // x values for col in pixel
            double[] xValues = Enumerable.Range(0, size).Select(x => x * pixelSize).ToArray();

            // pixel countup for width, height. if size of 1, then 1px is size of LightWidth/size
            double lightHeight = _iesData.Height;
            // e.g. 0.5 m at 0.02 m per pixel is 25 px, giving borders 237 and 262 around center
            // 250.
            double pixellightHeight = lightHeight / pixelSize;

            // calculating useful values for the following algorithm (rendering the specific y values only)
            Vector3 lightXAxis = Vector3.Normalize(xaxis);
            // Vertical angles are measured from +Y, independent of xaxis.
            Vector3 lightYAxis = new Vector3(0, 1, 0);
            // Borders are null when the luminous opening has no height.
            int? lightTopBorder = lightHeight == 0 ? null : (int?)(int)(
                center - pixellightHeight / 2.0);
            int? lightBottomBorder = lightHeight == 0 ? null : (int?)(int)(
                center + pixellightHeight / 2.0);

            // begin to end values for calculation, which ones must be calculated in pixel coords
            double startAngle = _iesData.VerticalAngles[0];
            // Only the first and last vertical angle decide which rows are computed.
            double endAngle = _iesData.VerticalAngles[_iesData.VerticalAngles.Count - 1];

            int imageStart;
            int imageEnd;

            // calculate start- and end-points
            if (startAngle == -90 && endAngle == 90)
            {
                // -90..90 computes rows center to size only.
                imageStart = center;
                imageEnd = size;
            }
            else if (startAngle >= 0 && endAngle <= 180)
            {
                // whole image
                imageStart = 0;
                // 0..180 and any subrange of it, such as 0..90, use all rows.
                imageEnd = size;
            }
            else if (startAngle >= -180 && endAngle <= 0)
            {
                // upper half of the image
                imageStart = 0;
                // Rows 0 to center only.
                imageEnd = center;
            }
            // don't attempt to calculate some beautiful image
            else
            {
                imageStart = 0;
                imageEnd = size;
            }

            // return collected data in an object
            return new RenderAttributes(
                centerInMeters,
                lightXAxis,
                lightYAxis,
                xValues,
                pixelSize,
                size,
                lightTopBorder,
                lightBottomBorder,
                imageStart,
                imageEnd);
        }
    }

    /// <summary>
    /// Samples only the 0° horizontal plane; horizontalAngle, distance and renderAttrs are ignored.
    /// </summary>
    public class Render0 : RenderStrategy
    {
        public Render0(IESData iesData) : base(iesData)
        {
        }

        protected override double[] GetHorizontalAngles(
            int size,
            double? horizontalAngle, 
            double? distance,
            RenderAttributes renderAttrs)
        {
            return Enumerable.Repeat(0.0, size).ToArray();
        }
    }

    public class Render0_90 : RenderStrategy
    {
        public Render0_90(IESData iesData) : base(iesData)
        {
        }

        protected override double[] GetHorizontalAngles(
            int size,
            double? horizontalAngle, 
            double? distance,
            RenderAttributes renderAttrs)
        {
            double[] horizontalAngles = new double[size];
            // parallel is unneccesarry - this is O(size) max

            // calculate Proj(AB)C with |AB| = light.x, A=(light.width/2, light.width/2, light.x),
            // B' = (x, light.width/2, light.width/2) for all C only in light-seen sides, and C' for others
            // then all angles between AC' (light-endpoint direction) and AB are the horizontal angles
            // then cos(alpha) = |AC'|/|AB|, thus alpha = arccos(cos(alpha)) = arccos(|AC'|/|AB|)
            if (distance == 0)
            {
                // edge case, this will be an acute angle
                for (int x = 0; x < size; x++)
                {
                    // Requires horizontalAngle when distance is 0; a null distance takes the other
                    // branch. The left side mirrors the angle, e.g. 30 gives 60 on the left and 30
                    // on the right.
                    horizontalAngles[x] = (renderAttrs.XValues[x] < renderAttrs.CenterInMeters) ?
                        90 - horizontalAngle.Value : horizontalAngle.Value;
                }
            }
            else
            {
                // A null distance is treated as 0 here.
                Vector3 lightPoint = new Vector3(
                    (float)renderAttrs.CenterInMeters,
                    (float)renderAttrs.CenterInMeters,
                    (float)distance.GetValueOrDefault());
                for (int x = 0; x < size; x++)
                {
                    // Direction from the light to column x on the wall's centre row.
                    Vector3 lightDir = new Vector3(
                        (float)renderAttrs.XValues[x],
                        (float)renderAttrs.CenterInMeters,
                        0) - lightPoint;
                    Vector3 lightDirN = Vector3.Normalize(lightDir);
                    Vector3 lightXAxisN = Vector3.Normalize(renderAttrs.LightXAxis);

                    double dot = IESMath.Clamp(Vector3.Dot(lightDirN, lightXAxisN), -1.0f, 1.0f);
                    double angle = Math.Acos(dot) * 180.0 / Math.PI;
                    // quadrant symmetry: the far side mirrors the 0-90 data
                    horizontalAngles[x] = angle > 90 ? 180 - angle : angle;
                }
            }

            return horizontalAngles;
        }
    }

    public class Render0_180 : RenderStrategy
    {
        public Render0_180(IESData iesData) : base(iesData)
        {
        }

        protected override double[] GetHorizontalAngles(
            int size,
            double? horizontalAngle, 
            double? distance,
            RenderAttributes renderAttrs)
        {
            double[] horizontalAngles = new double[size];
            // parallel is unneccesarry - this is O(size) max

            // calculate Proj(AB)C with |AB| = light.x, A=(light.width/2, light.width/2, light.x),
            // B' = (x, light.width/2, light.width/2) for all C only in light-seen sides, and C' for others
            // then all angles between AC' (light-endpoint direction) and AB are the horizontal angles
            // then cos(alpha) = |AC'|/|AB|, thus alpha = arccos(cos(alpha)) = arccos(|AC'|/|AB|)
            if (distance == 0)
            {
                // edge case, this will be an acute angle
                for (int x = 0; x < size; x++)
                {
                    // e.g. 30 gives 150 left of centre and 30 on the right.
                    horizontalAngles[x] = (renderAttrs.XValues[x] < renderAttrs.CenterInMeters) ?
                        180 - horizontalAngle.Value : horizontalAngle.Value;
                }
            }
            else
            {
                Vector3 lightPoint = new Vector3(
                    (float)renderAttrs.CenterInMeters,
                    (float)renderAttrs.CenterInMeters,
                    (float)distance.GetValueOrDefault());
                for (int x = 0; x < size; x++)
                {
                    Vector3 lightDir = new Vector3(
                        (float)renderAttrs.XValues[x],
                        (float)renderAttrs.CenterInMeters,
                        0) - lightPoint;
                    Vector3 lightDirN = Vector3.Normalize(lightDir);
                    Vector3 lightXAxisN = Vector3.Normalize(renderAttrs.LightXAxis);

                    double dot = IESMath.Clamp(Vector3.Dot(lightDirN, lightXAxisN), -1.0f, 1.0f);
                    // Acos yields 0..180, covering the 0-180 data without folding.
                    horizontalAngles[x] = Math.Acos(dot) * 180.0 / Math.PI;
                }
            }

            return horizontalAngles;
        }
    }

    public class Render0_360 : RenderStrategy
    {
        public Render0_360(IESData iesData) : base(iesData)
        {
        }

        protected override double[] GetHorizontalAngles(
            int size,
            double? horizontalAngle, 
            double? distance,
            RenderAttributes renderAttrs)
        {
            double[] horizontalAngles = new double[size];
            // parallel is unneccesarry - this is O(size) max

            // calculate Proj(AB)C with |AB| = light.x, A=(light.width/2, light.width/2, light.x),
            // B' = (x, light.width/2, light.width/2) for all C only in light-seen sides, and C' for others
            // then all angles between AC' (light-endpoint direction) and AB are the horizontal angles
            // then cos(alpha) = |AC'|/|AB|, thus alpha = arccos(cos(alpha)) = arccos(|AC'|/|AB|)
            if (distance == 0)
            {
                // edge case, this will be an acute angle
                for (int x = 0; x < size; x++)
                {
                    // e.g. 30 gives 210 left of centre and 30 on the right.
                    horizontalAngles[x] = (renderAttrs.XValues[x] < renderAttrs.CenterInMeters) ?
                        180 + horizontalAngle.Value : horizontalAngle.Value;
                }
            }
            else
            {
                Vector3 lightPoint = new Vector3(
                    (float)renderAttrs.CenterInMeters,
                    (float)renderAttrs.CenterInMeters,
                    (float)distance.GetValueOrDefault());
                for (int x = 0; x < size; x++)
                {
                    Vector3 lightDir = new Vector3(
                        (float)renderAttrs.XValues[x],
                        (float)renderAttrs.CenterInMeters,
                        0) - lightPoint;
                    Vector3 lightDirN = Vector3.Normalize(lightDir);
                    Vector3 lightXAxisN = Vector3.Normalize(renderAttrs.LightXAxis);

                    double dot = IESMath.Clamp(Vector3.Dot(lightDirN, lightXAxisN), -1.0f, 1.0f);
                    // Acos yields 0..180, so this branch never produces angles above 180.
                    horizontalAngles[x] = Math.Acos(dot) * 180.0 / Math.PI;
                }
            }

            return horizontalAngles;
        }
    }

    /// <summary>
    /// Per-render values from PrepareRenderData, fixed after construction. YStart is inclusive and
    /// YEnd exclusive.
    /// </summary>
    public class RenderAttributes
    {
        public double CenterInMeters { get; }
        public Vector3 LightXAxis { get; }
        public Vector3 LightYAxis { get; }
        public double[] XValues { get; }
        public double PixelSize { get; }
        public int ImageSize { get; }
        public int? LightTopBorder { get; }
        public int? LightBottomBorder { get; }
        public int YStart { get; }
        public int YEnd { get; }

        public RenderAttributes(
            double centerInMeters, 
            Vector3 lightXAxis,
            Vector3 lightYAxis,
            double[] xValues, 
            double pixelSize, 
            int imageSize,
            int? lightTopBorder,
            int? lightBottomBorder,
            int yStart,
            int yEnd)
        {
            CenterInMeters = centerInMeters;
            LightXAxis = lightXAxis;
            LightYAxis = lightYAxis;
            XValues = xValues;
            PixelSize = pixelSize;
            ImageSize = imageSize;
            LightTopBorder = lightTopBorder;
            LightBottomBorder = lightBottomBorder;
            YStart = yStart;
            YEnd = yEnd;
        }
    }

    public static class ArrayExtensions
    {
        /// <summary>
        /// Copies one row of the first dimension; its length is the second dimension.
        /// </summary>
        public static T[] GetRow<T>(this T[,] array, int rowIndex)
        {
            int cols = array.GetLength(1);
            T[] row = new T[cols];

            for (int col = 0; col < cols; col++)
            {
                row[col] = array[rowIndex, col];
            }

            return row;
        }
    }

    public static class IESMath
    {
        /// <summary>
        /// min must not exceed max; otherwise min is returned.
        /// </summary>
        public static double Clamp(double value, double min, double max)
        {
            return Math.Max(min, Math.Min(max, value));
        }
    }
}
