/*
 * Orders ForceSets of the same type by the ids of their forces, comparing Force1, then Force2,
 * then Force3 as far as the type has forces. Sets of different types, and sets whose compared ids
 * all tie, compare as equal.
 */
using System;
using System.Collections.Generic;

namespace LibraLib
{
    public class ForceSetComparer : IComparer<ForceSet>
    {
        /// <summary>
        /// For example, binomial (2,5) against (2,7) ties on Force1, and 5 &lt; 7 gives -1. (3,1)
        /// against (2,9) returns 1 from Force1 alone.
        /// </summary>
        public int Compare(ForceSet x, ForceSet y)
        {
            // Monomial sets compare by Force1.Id only.
            if(x.Type == ForceSetType.Monomial && y.Type == ForceSetType.Monomial)
            {
                if (x.Force1.Id < y.Force1.Id)
                {
                    return -1;
                }

                if (x.Force1.Id > y.Force1.Id)
                {
                    return 1;
                }
            }
            else if (x.Type == ForceSetType.Binomial && y.Type == ForceSetType.Binomial)
            {
                // Force2 decides only when Force1 ties.
                if (x.Force1.Id == y.Force1.Id)
                {
                    if (x.Force2.Id < y.Force2.Id)
                    {
                        return -1;
                    }

                    if(x.Force2.Id > y.Force2.Id)
                    {
                        return 1;
                    }
                }
                else
                {
                    if (x.Force1.Id < y.Force1.Id)
                    {
                        return -1;
                    }

                    if (x.Force1.Id > y.Force1.Id)
                    {
                        return 1;
                    }
                }

            }
            else if (x.Type == ForceSetType.Trinomial && y.Type == ForceSetType.Trinomial)
            {
                // Trinomial sets go one level deeper, so Force3 decides only when both Force1 and
                // Force2 tie.
                if (x.Force1.Id == y.Force1.Id)
                {
                    if (x.Force2.Id == y.Force2.Id)
                    {
                        if (x.Force3.Id < y.Force3.Id)
                        {
                            return -1;
                        }

                        if (x.Force3.Id > y.Force3.Id)
                        {
                            return 1;
                        }
                    }
                    else
                    {
                        if (x.Force2.Id < y.Force2.Id)
                        {
                            return -1;
                        }

                        if (x.Force2.Id > y.Force2.Id)
                        {
                            return 1;
                        }
                    }
                }
                else
                {
                    if (x.Force1.Id < y.Force1.Id)
                    {
                        return -1;
                    }

                    if (x.Force1.Id > y.Force1.Id)
                    {
                        return 1;
                    }
                }

            }



            // Reached for fully equal ids and for any pair of differing types, such as Monomial
            // against Binomial.
            return 0;
        }
    }
}
