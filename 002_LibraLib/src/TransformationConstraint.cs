/*
 * Describes a constraint on bar lengths as a type tag, a minimum and maximum bound, and optional
 * lists of predefined lengths and capacities. Each constructor sets the tag and fills only the
 * fields that suit it. IsNull tests whether the tag is still Undefined, and ToString builds a
 * short text summary.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Rhino;

namespace LibraLib
{
    //TransformationConstraint Class
    public class TransformationConstraint
    {
        public double minimumLength;
        public double maximumLength;
        public List<double> predefinedLengths;
        public List<double> predefinedCapacities;
        /// <summary>
        /// Starts as Undefined, and IsNull reports true until a constructor sets a known type.
        /// </summary>
        public ConstraintType Type = ConstraintType.Undefined;

        /// <summary>
        /// The default constructor of TransformationConstraint
        /// </summary>
        public TransformationConstraint() { }
        
        /// <summary>
        /// TransformationConstraint constructor for predefined bar lengths
        /// </summary>
        public TransformationConstraint(List<double> lengths)
        {
            this.Type = ConstraintType.PredefinedBars;
            // The bounds come from the list itself, so lengths {2, 3, 5} give [2, 5]. An empty
            // list makes LINQ Min throw, and predefinedCapacities stays null with this
            // constructor.
            this.minimumLength = lengths.Min();
            this.maximumLength = lengths.Max();
            this.predefinedLengths = lengths;
        }

        /// <summary>
        /// TransformationConstraint constructor for predefined bars: bounds, lengths and capacities
        /// </summary>
        public TransformationConstraint(double min, double max, List<double> lengths, List<double> capacities)
        {
            this.Type = ConstraintType.PredefinedBars;
            this.minimumLength = min;
            this.maximumLength = max;
            this.predefinedLengths = lengths;
            this.predefinedCapacities = capacities;
        }

        /// <summary>
        /// Constructor that is applicable to bounded lengths and equal lengths
        /// </summary>
        public TransformationConstraint(ConstraintType constraint, double min, double max) { 
            // Only these two cases set anything, so any other type leaves Type Undefined and both
            // bounds at 0.
            switch (constraint)
            {
                case ConstraintType.BoundedBarLengths:
                    this.Type = ConstraintType.BoundedBarLengths;
                    this.minimumLength = min;
                    this.maximumLength = max;
                    break;
                case ConstraintType.EqualBarLengths:
                    this.Type = ConstraintType.EqualBarLengths;
                    this.minimumLength = min;
                    this.maximumLength = max;
                    break;
            }
        }

        /// <summary>
        /// The copy constructor of the TransformationConstraint
        /// </summary>
        public TransformationConstraint(TransformationConstraint constraint_to_copy) { 
            this.Type = constraint_to_copy.Type;
            this.minimumLength = constraint_to_copy.minimumLength;
            this.maximumLength = constraint_to_copy.maximumLength;
            // The lists are assigned by reference, so the copy shares them with the source and
            // changes through either one show in both.
            this.predefinedLengths = constraint_to_copy.predefinedLengths;
            this.predefinedCapacities = constraint_to_copy.predefinedCapacities;
        }

        /// <summary>
        /// Check if the transformation constraint is undefined.
        /// </summary>
        internal bool IsNull()
        {
            return (this.Type == ConstraintType.Undefined);
        }

        public override string ToString()
        {
            string s = this.Type.ToString();
            // The EqualBarLengths and Undefined types fall through both branches and print only
            // the type name, without their bounds.
            if (this.Type == ConstraintType.BoundedBarLengths)
            {
                s += " lengths: " + "[" + minimumLength.ToString() + "," + maximumLength.ToString() + "]";
            }
            else if (this.Type == ConstraintType.PredefinedBars)
            {
                s += " predefined lengths, predefined capacities and bounds: " + "[" + minimumLength.ToString() + "," + maximumLength.ToString() + "]";
            }
            return s;
        }
    }
}
