/*
 * Holds a pair of force magnitudes, either given directly or drawn from a seeded generator within
 * plus or minus a bound. The constructors set the rule and fill both magnitudes up front, and
 * IsNull and ToString only read that state afterwards. A parameterless instance counts as null
 * because its rule stays Undefined.
 */
using System;

namespace LibraLib
{
    public class ForceIndeterminacies
    {
        //constructors
        public ForceIndeterminacies()
        { }

        public ForceIndeterminacies(int seed, double absolute_value)
        {
            this.forceIndeterminaciesRule = ForceIndeterminaciesRule.Random;
            this.seedNumber = seed;
            this.bound = absolute_value;
            // Seeding makes the draw repeatable, so the same seed and bound give the same two
            // magnitudes each time.
            this._randomness = new Random(seed);
            // Two draws, each bounded by -bound and bound. For example, bound 5 keeps both values
            // within [-5, 5].
            this.force_magnitudes = new double[] { TransformationHelper.RandomBoundedValue(this._randomness, -bound, bound), TransformationHelper.RandomBoundedValue(this._randomness, -bound, bound) };
        }

        public ForceIndeterminacies(double f1, double f2)
        {
            this.forceIndeterminaciesRule = ForceIndeterminaciesRule.UserDefinedMagnitude;
            this.force_magnitudes = new double[] { f1, f2 };
        }

        public ForceIndeterminacies(ForceIndeterminacies forceI_to_copy)
        {
            this.forceIndeterminaciesRule = forceI_to_copy.forceIndeterminaciesRule;
            // The copy gets its own two-element magnitudes array.
            this.force_magnitudes = new double[] { forceI_to_copy.force_magnitudes[0], forceI_to_copy.force_magnitudes[1] };
            this.seedNumber = forceI_to_copy.seedNumber;
            this.bound = forceI_to_copy.bound;
            // The generator reference is shared with the source, not reseeded.
            this._randomness = forceI_to_copy._randomness;
        }

        //fields
        public ForceIndeterminaciesRule forceIndeterminaciesRule = ForceIndeterminaciesRule.Undefined;
        public int seedNumber;
        public double bound;
        public double[] force_magnitudes = new double[3];
        private Random _randomness;

        //methods
        //Utility 
        internal bool IsNull()
        {
            bool result = false;
            // True for the parameterless constructor, whose rule is still Undefined, or once the
            // magnitudes array has been set to null.
            if (this.forceIndeterminaciesRule == ForceIndeterminaciesRule.Undefined || this.force_magnitudes ==  null)
            {
                result = true;
            }

            return result;
        }

        public override string ToString()
        {
            string title = " [" + this.force_magnitudes[0].ToString() + "," + this.force_magnitudes[1].ToString() + "]";
            if (this.forceIndeterminaciesRule == ForceIndeterminaciesRule.Random)
            {
                // Random instances also print the seed and the symmetric domain. For example,
                // bound 2 prints domain: [-2,2].
                title += " seed number: " + this.seedNumber.ToString() + " domain: [" + (this.bound * -1).ToString() + "," + this.bound.ToString() + "]";
            }
            else if (this.forceIndeterminaciesRule == ForceIndeterminaciesRule.UserDefinedMagnitude)
            {
            }
            return this.forceIndeterminaciesRule.ToString() + title;
        }
    }
}
