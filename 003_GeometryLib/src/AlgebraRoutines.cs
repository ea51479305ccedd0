/*
 * Extension methods on double, int and double arrays wrap Math and LINQ so numeric code reads in
 * method-call form. Rounding to four digits is the shared tolerance: AlmostEqual and _isBoundedBy
 * compare values only after Round. The other helpers are stateless and can be called in any order.
 */
using System;
using System.Linq;

namespace GeometryLib
{
    public static class AlgebraRoutines
    {
        //Precision
        public static double Round(this double x, int precision_digits = 4)
        {
            return Math.Round(x, precision_digits);
        }

        public static bool AlmostEqual(this double x, double y)
        {
            // Both sides are rounded to four digits before an exact comparison, so 1.00004 and 1.0
            // match, while 1.00004 and 1.00006 round to 1.0 and 1.0001 and do not.
            return x.Round() == y.Round();
        }

        //Power and Root

        public static int Pow(this int value, int power)
        {
            // Multiplies value by itself power times, starting from 1, so 3.Pow(4) is 81 and a
            // power of 0 gives 1; a negative power makes Enumerable.Repeat throw.
            return Enumerable.Repeat(value, power).Aggregate(1, (a, b) => a * b);
        }

        public static double Pow(this double value, double power)
        {
            return Math.Pow(value, power);
        }

        public static double Abs(this double x)
        {
            return Math.Abs(x);
        }
        public static int Abs(this int x)
        {
            return Math.Abs(x);
        }

        public static double Sqrt(this double x)
        {
            return Math.Sqrt(x);
        }
        public static double Sqrt(this int x)
        {
            return Math.Sqrt(x);
        }

        //Trigonometry

        public static double Cos(this double x)
        {
            return Math.Cos(x);
        }
        public static double Cos(this int x)
        {
            return Math.Cos(x);
        }


        public static double Sin(this double x)
        {
            return Math.Sin(x);
        }
        public static double Sin(this int x)
        {
            return Math.Sin(x);
        }


        public static double ToRadians(this double x)
        {
            return x * Math.PI / 180;
        }
        public static double ToDegrees(this double x)
        {
            return x * 180 / Math.PI;
        }


        //Others

        internal static int Floor(this double x)
        {
            return (int)Math.Floor(x);
        }
        private static int _ceiling(this double x)
        {
            return (int)Math.Ceiling(x);
        }

        private static double _crop(this double x, double bound1, double bound2)
        {
            // Ordering the bounds first lets callers pass them in either order.
            double min_bound = Math.Min(bound1, bound2);
            double max_bound = Math.Max(bound1, bound2);

            if (x<min_bound)
                return min_bound;
            else if (x>max_bound)
                return max_bound;

            return x;
        }

        private static bool _isBoundedBy(this double x, double bound1, double bound2)
        {
            double diff_min = Math.Min(bound1, bound2) - x;
            // Rounding the differences lets x sit within rounding tolerance outside a bound and
            // still count as inside: x = 1.00003 with bounds 0 and 1 gives a diff_max that rounds
            // to 0.
            diff_min = diff_min.Round();
            double diff_max = Math.Max(bound1, bound2) - x;
            diff_max = diff_max.Round();

            return diff_min <= 0 && diff_max >= 0;
        }

        private static double _closestMultipleOf(this double x, double multiplicand)
        {
            double remainder = x % multiplicand;

            // Picks the nearer multiple: 7 with multiplicand 3 has remainder 1, below 1.5, giving
            // 6, while 8 has remainder 2, giving 9.
            if (remainder < multiplicand / 2.0)
                return x - remainder;
            else
                return x + multiplicand - remainder;
        }

        private static double _floorMultipleOf(this double x, double multiplicand)
        {
            return x - x % multiplicand;
        }

        private static double _ceilingMultipleOf(double x, double multiplicand)
        {
            // For example, 7 with multiplicand 3 gives 7 - 1 + 3 = 9.
            return x - (x % multiplicand) + multiplicand;
        }

        //Stats

        public static double Mean(this double[] vector)
        {
            return vector.Average();
        }

        public static double Std(this double[] vector)
        {
            double meanValue = vector.Mean();
            
            // Divides by the count, not by count minus one: {2, 4} has mean 3 and squared
            // deviations 1 and 1, so the result is 1. An empty array makes Average throw.
            return Math.Sqrt(vector.Average(v => Math.Pow(v - meanValue, 2)));
        }
    }
}
