/*
 * Enumerates constraint kinds for bars, angles and sections, with Undefined last.
 */
namespace LibraLib
{
    public enum ConstraintType 
    { 
        BoundedBarLengths,
        PredefinedBars,
        EqualBarLengths,
        BarAngles,
        SymmetricSections,
        PredefinedSections,
        Undefined 
    }
}
