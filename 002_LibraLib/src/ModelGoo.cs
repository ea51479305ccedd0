/*
 * Wraps a structural Model as Grasshopper goo so it can pass between component parameters, be
 * duplicated and cast, and be saved to and loaded from a Grasshopper archive. Write flattens the
 * model into keyed items. Each collection writes its count first, then one entry per position
 * under a shared key and that index. Read undoes this by reading each count and then the indexed
 * entries, falling back to defaults when a key is absent, and finally assigns one newly built
 * Model. The key names and their indexing must stay identical in Write and Read, or saved
 * documents will no longer load.
 */
using GH_IO.Serialization;
using Grasshopper.Kernel;
using Rhino.Geometry;
using Rhino.Runtime;
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;

namespace LibraLib
{
    /// <summary>
    /// Holds a Model as Value. The copy constructor, Duplicate, CastFrom and CastTo all call
    /// Model.Duplicate rather than handing out or keeping the incoming reference. The constructor
    /// that takes a Model passes that instance to the base as it is, so the caller and the goo then
    /// share one model.
    /// </summary>
    public class ModelGoo : Grasshopper.Kernel.Types.GH_Goo<Model>
    {
        /// <summary>
        /// Grasshopper creates goo through this constructor before calling Read. Starting from a
        /// new Model lets IsValid and ToString call IsEmpty straight away; whether a fresh model
        /// counts as empty is up to Model.IsEmpty.
        /// </summary>
        public ModelGoo() : base()
        {
            this.Value = new Model();
        }

        public ModelGoo(Model model) : base(model)
        {
        }

        /// <summary>
        /// other_model and its Value must both be non-null, because Duplicate is called on them
        /// without a check.
        /// </summary>
        public ModelGoo(ModelGoo other_model)
        {
            this.Value = other_model.Value.Duplicate();
        }

        /// <summary>
        /// Goes through the copy constructor, so the result holds a duplicate of Value. Unlike
        /// Duplicate, it has no separate branch for an empty model and returns the concrete type.
        /// </summary>
        public ModelGoo DuplicateModelWithDomain()
        {
            return new ModelGoo(this);
        }

        /// <summary>
        /// Validity depends only on Model.IsEmpty, so a model that is not empty is valid whatever
        /// its contents.
        /// </summary>
        public override bool IsValid
        {
            get { return !Value.IsEmpty(); }
        }

        /// <summary>
        /// Uses the same test as IsValid, so the message is empty exactly when IsValid is true.
        /// </summary>
        public override string IsValidWhyNot
        {
            get { if (!Value.IsEmpty()) { return string.Empty; } return "Missing ModelWithDomain instance"; }
        }
        public override string TypeDescription
        {
            get
            {
                return ("A model with domain");
            }
        }
        public override string TypeName
        {
            get
            {
                return ("ModelWithDomain"); ;
            }
        }

        /// <summary>
        /// An empty model is replaced by a fresh default goo instead of being duplicated. Any other
        /// model goes through Model.Duplicate, so the copy and the original do not share the same
        /// Model reference.
        /// </summary>
        public override Grasshopper.Kernel.Types.IGH_Goo Duplicate()
        {
            if (Value.IsEmpty())
            {
                return new ModelGoo();
            }
            return new ModelGoo(Value.Duplicate());
        }

        /// <summary>
        /// Returns null, not an empty string, for an empty model; otherwise the text comes from
        /// Model.ToString.
        /// </summary>
        public override string ToString()
        {
            if (Value.IsEmpty())
            { return null; }
            return Value.ToString();
        }

        /// <summary>
        /// Only a Model instance is accepted, and it is stored as a duplicate. Anything else
        /// returns false, including another ModelGoo and null, and Value is left unchanged.
        /// </summary>
        public override bool CastFrom(object source)
        {
            if (source == null) return false;
            if (source is Model m)
            {
                this.Value = m.Duplicate();
                return true;
            }

            return false;
        }
        /// <summary>
        /// IsAssignableFrom holds when TQ is Model, any base type of Model, or object; for example,
        /// a request for object succeeds and a request for string fails. The cast goes through
        /// object because a generic TQ cannot be converted from Model directly. The target always
        /// receives a duplicate.
        /// </summary>
        public override bool CastTo<TQ>(ref TQ target)
        {
            Type type = typeof(TQ);
            if (type.IsAssignableFrom(typeof(Model)))
            {
                target = (TQ)(object)this.Value.Duplicate();
                return true;
            }

            return false;
        }

        /// <summary>
        /// When the model is empty, nothing is written at all, and Read then builds a model whose
        /// collections are all empty and whose id is -1. Otherwise sections are written in this
        /// order: id, nodes, bars, forces, design domain, interim indices, initial forces, Rhino
        /// bars, policy history, force history. The method returns true whenever it finishes
        /// without an exception.
        /// </summary>
        public override bool Write(GH_IWriter writer)
        {

            if (!Value.IsEmpty())
            {
                writer.SetInt32("Model_Id", this.Value.Id);

                // The count is written even when it is zero, so Read can tell an empty list apart
                // from an archive that has no node section.
                writer.SetInt32("NumericNodesCount", this.Value.Nodes.Length);

                if (this.Value.Nodes.Length > 0)
                {
                    // Each node's three fields share index i. The coordinate goes in as a plain
                    // three-element array that Read turns back into a Point3d with
                    // GooUtilities.DoubleArrayToPoint3d.
                    for (int i = 0; i < this.Value.Nodes.Length; i++)
                    {
                        var node = this.Value.Nodes[i];
                        writer.SetInt32("NumericNode_Id", i, node.Id);
                        writer.SetString("NumericNode_Name", i, node.Name);
                        writer.SetDoubleArray("NumericNode_Coord", i, new double[] { node.Coord.X, node.Coord.Y, node.Coord.Z });
                    }
                }

                // Bars are written in the same way as nodes: count first, then every field keyed
                // by the bar's position.
                writer.SetInt32("BarsCount", this.Value.Bars.Length);

                if (this.Value.Bars.Length > 0)
                {
                    for (int i = 0; i < this.Value.Bars.Length; i++)
                    {
                        var bar = this.Value.Bars[i];
                        writer.SetInt32("Bar_Id", i, bar.Id);
                        writer.SetString("Bar_Name", i, bar.Name);
                        writer.SetBoolean("Bar_InCompression", i, bar.IsInCompression);
                        writer.SetDouble("Bar_Magnitude", i, bar.ForceMagnitude);

                        // Each bar carries its own copy of its end nodes' ids and coordinates.
                        // Read builds new Node objects from these per bar and does not look them
                        // up in the node list. A null end node writes no keys for that end.
                        if (bar.StartNode != null)
                        {
                            writer.SetInt32("Bar_FormA_Id", i, bar.StartNode.Id);
                            writer.SetDoubleArray("Bar_FormA_Coord", i, new double[] { bar.StartNode.Coord.X, bar.StartNode.Coord.Y, bar.StartNode.Coord.Z });
                        }
                        if (bar.EndNode != null)
                        {
                            writer.SetInt32("Bar_FormB_Id", i, bar.EndNode.Id);
                            writer.SetDoubleArray("Bar_FormB_Coord", i, new double[] { bar.EndNode.Coord.X, bar.EndNode.Coord.Y, bar.EndNode.Coord.Z });
                        }
                    }
                }

                // Forces follow the same count-then-indexed layout, under their own key names.
                writer.SetInt32("ForcesCount", this.Value.Forces.Length);

                if (this.Value.Forces.Length > 0)
                {
                    for (int i = 0; i < this.Value.Forces.Length; i++)
                    {
                        var force = this.Value.Forces[i];
                        writer.SetInt32("Force_Id", i, force.Id);
                        writer.SetString("Force_Name", i, force.Name);
                        writer.SetBoolean("Force_IsPushing", i, force.IsPushing);
                        // With no anchor, the anchor keys are skipped for this index. Read then
                        // keeps the anchor id at -1, and its id filter leaves such a force out of
                        // the rebuilt list.
                        if (force.Anchor != null)
                        {
                            writer.SetInt32("Force_Anchor_Id", i, this.Value.Forces[i].Anchor.Id);
                            writer.SetString("Force_Anchor_Name", i, this.Value.Forces[i].Anchor.Name);
                            writer.SetDoubleArray("Force_Coord", i, new double[] { this.Value.Forces[i].AnchorPoint.X, this.Value.Forces[i].AnchorPoint.Y, this.Value.Forces[i].AnchorPoint.Z });
                        }
                        // The force vector is written whether or not an anchor exists.
                        writer.SetDoubleArray("Force_Vector", i, new double[] { this.Value.Forces[i].ForceVec.X, this.Value.Forces[i].ForceVec.Y, this.Value.Forces[i].ForceVec.Z });
                    }
                }

                // Each of the domain's six arrays is written with its own count, and only when
                // that array is non-null. Read builds a Domain only if all six counts are present,
                // so a single null array here makes the domain read back as null.
                if (this.Value.DesignDomain != null)
                {
                    if (this.Value.DesignDomain.PointsIn != null)
                    {
                        writer.SetInt32("DesignDomain_PointsInCount", this.Value.DesignDomain.PointsIn.Length);

                        for (int i = 0; i < this.Value.DesignDomain.PointsIn.Length; i++)
                        {
                            // Points are stored as double arrays through GooUtilities. Curves,
                            // below, are stored as bytes through
                            // GH_Convert.CommonObjectToByteArray and read back with the matching
                            // ByteArrayToCommonObject.
                            writer.SetDoubleArray("DesignDomain_PointsIn", i, GooUtilities.Point3dToDoubleArray(Value.DesignDomain.PointsIn[i]));
                        }
                    }
                    if (this.Value.DesignDomain.PointsOut != null)
                    {
                        writer.SetInt32("DesignDomain_PointsOutCount", this.Value.DesignDomain.PointsOut.Length);

                        for (int i = 0; i < this.Value.DesignDomain.PointsOut.Length; i++)
                        {
                            writer.SetDoubleArray("DesignDomain_PointsOut", i, GooUtilities.Point3dToDoubleArray(Value.DesignDomain.PointsOut[i]));
                        }
                    }
                    if (this.Value.DesignDomain.SegmentsIn != null)
                    {
                        writer.SetInt32("DesignDomain_SegmentsInCount", this.Value.DesignDomain.SegmentsIn.Length);

                        for (int i = 0; i < this.Value.DesignDomain.SegmentsIn.Length; i++)
                        {
                            // Segments are serialized as generic common objects and read back as
                            // LineCurve, so these entries must hold line curves for the round trip
                            // to give the same type.
                            writer.SetByteArray("DesignDomain_SegmentsIn", i, GH_Convert.CommonObjectToByteArray(Value.DesignDomain.SegmentsIn[i]));
                        }
                    }
                    if (this.Value.DesignDomain.SegmentsOut != null)
                    {
                        writer.SetInt32("DesignDomain_SegmentsOutCount", this.Value.DesignDomain.SegmentsOut.Length);

                        for (int i = 0; i < this.Value.DesignDomain.SegmentsOut.Length; i++)
                        {
                            writer.SetByteArray("DesignDomain_SegmentsOut", i, GH_Convert.CommonObjectToByteArray(Value.DesignDomain.SegmentsOut[i]));
                        }
                    }
                    if (this.Value.DesignDomain.FlatRegionsIn != null)
                    {
                        writer.SetInt32("DesignDomain_RegionsInCount", this.Value.DesignDomain.FlatRegionsIn.Length);

                        for (int i = 0; i < this.Value.DesignDomain.FlatRegionsIn.Length; i++)
                        {
                            writer.SetByteArray("DesignDomain_RegionsIn", i, GH_Convert.CommonObjectToByteArray(Value.DesignDomain.FlatRegionsIn[i]));
                        }
                    }
                    if (this.Value.DesignDomain.FlatRegionsOut != null)
                    {
                        writer.SetInt32("DesignDomain_RegionsOutCount", this.Value.DesignDomain.FlatRegionsOut.Length);

                        for (int i = 0; i < this.Value.DesignDomain.FlatRegionsOut.Length; i++)
                        {
                            writer.SetByteArray("DesignDomain_RegionsOut", i, GH_Convert.CommonObjectToByteArray(Value.DesignDomain.FlatRegionsOut[i]));
                        }
                    }
                }

                // The count comes from NumberInterimForces, but the indices come from Temp, so
                // Temp needs at least that many entries. With zero, nothing is written and Read
                // produces an empty list.
                if (this.Value.NumberInterimForces > 0)
                {
                    writer.SetInt32("TempForcesCount", this.Value.NumberInterimForces);

                    for (int i = 0; i < this.Value.NumberInterimForces; i++)
                    {
                        writer.SetInt32("TempForce_Index", i, this.Value.Temp[i]);
                    }
                }
                // Initial forces repeat the force layout under the InitialForce_ prefix. The count
                // is written only when there is at least one, which Read treats the same as an
                // absent section.
                if (this.Value.InitialForces.Length > 0)
                {
                    writer.SetInt32("InitialForcesCount", this.Value.InitialForces.Length);

                    for (int i = 0; i < this.Value.InitialForces.Length; i++)
                    {
                        var force = this.Value.InitialForces[i];
                        writer.SetInt32("InitialForce_Id", i, force.Id);
                        writer.SetString("InitialForce_Name", i, force.Name);
                        writer.SetBoolean("InitialForce_IsPushing", i, force.IsPushing);
                        if (this.Value.InitialForces[i].Anchor != null)
                        {
                            writer.SetInt32("InitialForce_Anchor_Id", i, force.Anchor.Id);
                            writer.SetString("InitialForce_Anchor_Name", i, this.Value.InitialForces[i].Anchor.Name);
                            writer.SetDoubleArray("InitialForce_Coord", i, new double[] { force.AnchorPoint.X, force.AnchorPoint.Y, force.AnchorPoint.Z });
                        }
                        writer.SetDoubleArray("InitialForce_Vector", i, new double[] { force.ForceVec.X, force.ForceVec.Y, force.ForceVec.Z });
                    }
                }

                // Each Rhino bar curve is serialized to bytes in the same way as the domain
                // curves.
                if (this.Value.RhinoBars.Count > 0)
                {
                    writer.SetInt32("RhinoBarsCount", this.Value.RhinoBars.Count);

                    for (int i = 0; i < this.Value.RhinoBars.Count; i++)
                    {
                        writer.SetByteArray("RhinoBar", i, GH_Convert.CommonObjectToByteArray(this.Value.RhinoBars[i]));
                    }
                }

                // Dictionary entries are written by position i. Each entry's key is stored
                // separately under PoliciesHistoryInt so Read can restore the dictionary.
                // Enumeration order decides the positions, but the keys keep the mapping exact.
                if (this.Value.PoliciesHistory.Count > 0)
                {
                    writer.SetInt32("PoliciesHistoryCount", this.Value.PoliciesHistory.Count);

                    for (int i = 0; i < this.Value.PoliciesHistory.Count; i++)
                    {
                        var keyValue = this.Value.PoliciesHistory.ElementAt(i);
                        writer.SetInt32("PoliciesHistoryInt", i, keyValue.Key);

                        var polhist = keyValue.Value;

                        // When polhist.IsNull() is true, only the key is written for this index.
                        // Read still creates an entry for it, with every policy part left at its
                        // default.
                        if (!polhist.IsNull())
                        {
                            // Stores the enum's numeric value minus one, and Actual_EntropyRate
                            // below uses the same offset. Read passes the stored integer to
                            // TransformationHelper.RemapEntropyRate, so that mapping must undo
                            // this offset.
                            writer.SetInt32("EntropyRate", i, (int)polhist.entR - 1);

                            // Enum values are written as raw integers, and Read maps each one back
                            // through a matching TransformationHelper.Remap method.
                            writer.SetInt32("NodePlacementRule", i, (int)polhist.nodeP.nodePlacementRule);

                            // Each optional value is written inside its own try. If reading or
                            // writing one value throws, only that key is dropped and the rest of
                            // the entry is still written. Read then falls back to its default for
                            // that key: NaN, -1, an origin point or false.
                            try
                            {
                                writer.SetDouble("tParameter", i, polhist.nodeP.tParam);
                            }
                            catch { }
                            try
                            {
                                writer.SetDouble("Angle", i, polhist.nodeP.angle);
                            }
                            catch { }
                            try
                            {
                                writer.SetDoubleArray("NodePlacementReferencedPoint", i, GooUtilities.Point3dToDoubleArray(polhist.nodeP.selectedPoint));
                            }
                            catch { }
                            try
                            {
                                writer.SetDouble("ClearanceDistance", i, polhist.nodeP.clearanceDistance);
                            }
                            catch { }
                            try
                            {
                                writer.SetInt32("NodePlacementSeedNumber", i, polhist.nodeP.seedNumber);
                            }
                            catch { }

                            // The selection rule, set type and configuration are written for every
                            // step. Read builds a ForceSelection only when all three map to
                            // defined values.
                            writer.SetInt32("ForceSelectionRule", i, (int)polhist.forceS.forceSelectionRule);

                            writer.SetInt32("ForcesetType", i, (int)polhist.forceS.forceSetType);

                            writer.SetInt32("TopoConfiguration", i, (int)polhist.forceS.topologicalConfiguration);
                            try
                            {
                                // The casts to Point3d, bool, int and double sit inside try
                                // blocks, so if a cast throws, that key is skipped rather than the
                                // whole entry failing.
                                writer.SetDoubleArray("ForceSelectionReferencedPoint", i, GooUtilities.Point3dToDoubleArray((Point3d)polhist.forceS.referencedPoint));
                            }
                            catch { }
                            try
                            {
                                writer.SetBoolean("FlipForces", i, (bool)polhist.forceS.flipForces);
                            }
                            catch { }
                            try
                            {
                                writer.SetInt32("ForceSelectionSeedNumber", i, (int)polhist.forceS.seedNumber);
                            }
                            catch { }
                            try
                            {
                                writer.SetDouble("ForceSetID", i, (double)polhist.forceS.forcesetID);
                            }
                            catch { }

                            // The explicit force set is stored only for the ManuallyExplicit rule,
                            // and Read looks for the ForceSet_ keys under the same condition. Each
                            // of the up to three forces is written only when non-null.
                            if (polhist.forceS.forceSelectionRule == ForceSelectionRule.ManuallyExplicit)
                            {
                                writer.SetInt32("ForceSet_Type", i, (int)polhist.forceS.forceSet.Type);

                                writer.SetInt32("ForceSet_Configuration", i, (int)polhist.forceS.forceSet.Configuration);

                                if (polhist.forceS.forceSet.Force1 != null)
                                {
                                    writer.SetInt32("ForceSet_F1_Id", i, polhist.forceS.forceSet.Force1.Id);
                                    writer.SetString("ForceSet_F1_Name", i, polhist.forceS.forceSet.Force1.Name);
                                    writer.SetBoolean("ForceSet_F1_IsPushing", i, polhist.forceS.forceSet.Force1.IsPushing);
                                    if (polhist.forceS.forceSet.Force1.Anchor != null)
                                    {
                                        writer.SetInt32("ForceSet_F1_Anchor_Id", i, polhist.forceS.forceSet.Force1.Anchor.Id);
                                        writer.SetString("ForceSet_F1_Anchor_Name", i, polhist.forceS.forceSet.Force1.Anchor.Name);
                                        writer.SetDoubleArray("ForceSet_F1_Coord", i, new double[] { polhist.forceS.forceSet.Force1.AnchorPoint.X, polhist.forceS.forceSet.Force1.AnchorPoint.Y, polhist.forceS.forceSet.Force1.AnchorPoint.Z });
                                    }
                                    writer.SetDoubleArray("ForceSet_F1_Vector", i, new double[] { polhist.forceS.forceSet.Force1.ForceVec.X, polhist.forceS.forceSet.Force1.ForceVec.Y, polhist.forceS.forceSet.Force1.ForceVec.Z });
                                }
                                if (polhist.forceS.forceSet.Force2 != null)
                                {
                                    writer.SetInt32("ForceSet_F2_Id", i, polhist.forceS.forceSet.Force2.Id);
                                    writer.SetString("ForceSet_F2_Name", i, polhist.forceS.forceSet.Force2.Name);
                                    writer.SetBoolean("ForceSet_F2_IsPushing", i, polhist.forceS.forceSet.Force2.IsPushing);
                                    if (polhist.forceS.forceSet.Force2.Anchor != null)
                                    {
                                        writer.SetInt32("ForceSet_F2_Anchor_Id", i, polhist.forceS.forceSet.Force2.Anchor.Id);
                                        writer.SetString("ForceSet_F2_Anchor_Name", i, polhist.forceS.forceSet.Force2.Anchor.Name);
                                        writer.SetDoubleArray("ForceSet_F2_Coord", i, new double[] { polhist.forceS.forceSet.Force2.AnchorPoint.X, polhist.forceS.forceSet.Force2.AnchorPoint.Y, polhist.forceS.forceSet.Force2.AnchorPoint.Z });
                                    }
                                    writer.SetDoubleArray("ForceSet_F2_Vector", i, new double[] { polhist.forceS.forceSet.Force2.ForceVec.X, polhist.forceS.forceSet.Force2.ForceVec.Y, polhist.forceS.forceSet.Force2.ForceVec.Z });
                                }
                                if (polhist.forceS.forceSet.Force3 != null)
                                {
                                    writer.SetInt32("ForceSet_F3_Id", i, polhist.forceS.forceSet.Force3.Id);
                                    writer.SetString("ForceSet_F3_Name", i, polhist.forceS.forceSet.Force3.Name);
                                    writer.SetBoolean("ForceSet_F3_IsPushing", i, polhist.forceS.forceSet.Force3.IsPushing);
                                    if (polhist.forceS.forceSet.Force3.Anchor != null)
                                    {
                                        writer.SetInt32("ForceSet_F3_Anchor_Id", i, polhist.forceS.forceSet.Force3.Anchor.Id);
                                        writer.SetString("ForceSet_F3_Anchor_Name", i, polhist.forceS.forceSet.Force3.Anchor.Name);
                                        writer.SetDoubleArray("ForceSet_F3_Coord", i, new double[] { polhist.forceS.forceSet.Force3.AnchorPoint.X, polhist.forceS.forceSet.Force3.AnchorPoint.Y, polhist.forceS.forceSet.Force3.AnchorPoint.Z });
                                    }
                                    writer.SetDoubleArray("ForceSet_F3_Vector", i, new double[] { polhist.forceS.forceSet.Force3.ForceVec.X, polhist.forceS.forceSet.Force3.ForceVec.Y, polhist.forceS.forceSet.Force3.ForceVec.Z });
                                }
                            }

                            // The magnitudes array is written without a null check. Read uses its
                            // first two entries to construct ForceIndeterminacies, so a round trip
                            // needs at least two values here.
                            writer.SetInt32("ForceIndeterminaciesRule", i, (int)polhist.forceI.forceIndeterminaciesRule);

                            writer.SetDoubleArray("ForceIndeterminacies_Magnitudes", i, polhist.forceI.force_magnitudes);

                            try
                            {
                                writer.SetDouble("ForceIndeterminacies_Bounds", i, polhist.forceI.bound);
                            }
                            catch { }
                            try
                            {
                                writer.SetInt32("ForceIndeterminacies_SeedNumber", i, polhist.forceI.seedNumber);
                            }
                            catch { }

                            // Length limits are written only for BoundedBarLengths and lengths
                            // only for PredefinedBars. Read uses the stored type to decide which
                            // of them to look for; a step without a constraint writes none.
                            if (polhist.constraint != null)
                                writer.SetInt32("TransformationConstraint", i, (int)polhist.constraint.Type);
                            if (polhist.constraint?.Type == ConstraintType.BoundedBarLengths)
                            {
                                writer.SetDouble("MinLength", i, polhist.constraint.minimumLength);
                                writer.SetDouble("MaxLength", i, polhist.constraint.maximumLength);
                            }
                            if (polhist.constraint?.Type == ConstraintType.PredefinedBars)
                            {
                                writer.SetDoubleArray("PredefinedLengths", i, polhist.constraint.predefinedLengths.ToArray());
                            }

                            // The force set actually applied at this step is written on every
                            // step, with no check on Forceset itself. Its keys use the Actual_
                            // prefix so they cannot clash with the policy's ForceSet_ keys at the
                            // same index.
                            writer.SetInt32("Actual_ForceSet_Type", i, (int)polhist.Forceset.Type);

                            writer.SetInt32("Actual_ForceSet_Configuration", i, (int)polhist.Forceset.Configuration);

                            if (polhist.Forceset.Force1 != null)
                            {
                                writer.SetInt32("Actual_ForceSet_F1_Id", i, polhist.Forceset.Force1.Id);
                                writer.SetString("Actual_ForceSet_F1_Name", i, polhist.Forceset.Force1.Name);
                                writer.SetBoolean("Actual_ForceSet_F1_IsPushing", i, polhist.Forceset.Force1.IsPushing);
                                if (polhist.Forceset.Force1.Anchor != null)
                                {
                                    writer.SetInt32("Actual_ForceSet_F1_Anchor_Id", i, polhist.Forceset.Force1.Anchor.Id);
                                    writer.SetString("Actual_ForceSet_F1_Anchor_Name", i, polhist.Forceset.Force1.Anchor.Name);
                                    writer.SetDoubleArray("Actual_ForceSet_F1_Coord", i, new double[] { polhist.Forceset.Force1.AnchorPoint.X, polhist.Forceset.Force1.AnchorPoint.Y, polhist.Forceset.Force1.AnchorPoint.Z });
                                }
                                writer.SetDoubleArray("Actual_ForceSet_F1_Vector", i, new double[] { polhist.Forceset.Force1.ForceVec.X, polhist.Forceset.Force1.ForceVec.Y, polhist.Forceset.Force1.ForceVec.Z });
                            }
                            if (polhist.Forceset.Force2 != null)
                            {
                                writer.SetInt32("Actual_ForceSet_F2_Id", i, polhist.Forceset.Force2.Id);
                                writer.SetString("Actual_ForceSet_F2_Name", i, polhist.Forceset.Force2.Name);
                                writer.SetBoolean("Actual_ForceSet_F2_IsPushing", i, polhist.Forceset.Force2.IsPushing);
                                if (polhist.Forceset.Force2.Anchor != null)
                                {
                                    writer.SetInt32("Actual_ForceSet_F2_Anchor_Id", i, polhist.Forceset.Force2.Anchor.Id);
                                    writer.SetString("Actual_ForceSet_F2_Anchor_Name", i, polhist.Forceset.Force2.Anchor.Name);
                                    writer.SetDoubleArray("Actual_ForceSet_F2_Coord", i, new double[] { polhist.Forceset.Force2.AnchorPoint.X, polhist.Forceset.Force2.AnchorPoint.Y, polhist.Forceset.Force2.AnchorPoint.Z });
                                }
                                writer.SetDoubleArray("Actual_ForceSet_F2_Vector", i, new double[] { polhist.Forceset.Force2.ForceVec.X, polhist.Forceset.Force2.ForceVec.Y, polhist.Forceset.Force2.ForceVec.Z });
                            }
                            if (polhist.Forceset.Force3 != null)
                            {
                                writer.SetInt32("Actual_ForceSet_F3_Id", i, polhist.Forceset.Force3.Id);
                                writer.SetString("Actual_ForceSet_F3_Name", i, polhist.Forceset.Force3.Name);
                                writer.SetBoolean("Actual_ForceSet_F3_IsPushing", i, polhist.Forceset.Force3.IsPushing);
                                if (polhist.Forceset.Force3.Anchor != null)
                                {
                                    writer.SetInt32("Actual_ForceSet_F3_Anchor_Id", i, polhist.Forceset.Force3.Anchor.Id);
                                    writer.SetString("Actual_ForceSet_F3_Anchor_Name", i, polhist.Forceset.Force3.Anchor.Name);
                                    writer.SetDoubleArray("Actual_ForceSet_F3_Coord", i, new double[] { polhist.Forceset.Force3.AnchorPoint.X, polhist.Forceset.Force3.AnchorPoint.Y, polhist.Forceset.Force3.AnchorPoint.Z });
                                }
                                writer.SetDoubleArray("Actual_ForceSet_F3_Vector", i, new double[] { polhist.Forceset.Force3.ForceVec.X, polhist.Forceset.Force3.ForceVec.Y, polhist.Forceset.Force3.ForceVec.Z });
                            }

                            // The point applied at this step is stored as a plain coordinate
                            // array.
                            writer.SetDoubleArray("Actual_Point", i, GooUtilities.Point3dToDoubleArray(polhist.Point));

                            writer.SetInt32("Actual_EntropyRate", i, (int)polhist.EntR_Applied - 1);
                        }

                    }
                }
                // Each history entry is an array of vectors. Its length goes in the parent under
                // index i, and its vectors go in a child chunk named ForceCoord3dTransformations
                // with index i. Read must find the chunk with that same name and index.
                if (this.Value.ForcesHistory.Count > 0)
                {
                    writer.SetInt32("ForcesHistoryCount", this.Value.ForcesHistory.Count);
                    for (int i = 0; i < this.Value.ForcesHistory.Count; i++)
                    {
                        var keyValue = this.Value.ForcesHistory.ElementAt(i);
                        writer.SetInt32("ForceHistoryInt", i, keyValue.Key);

                        var fHistory = keyValue.Value;
                        var counter = fHistory.Length;

                        writer.SetInt32("ForceCoord3dTransformationsCount", i, counter);
                        var writerFCoord = writer.CreateChunk("ForceCoord3dTransformations", i);
                        for (int j = 0; j < counter; j++)
                        {
                            // Inside the chunk, vectors are indexed by j from zero, so every
                            // entry's vectors restart at zero in their own chunk.
                            writerFCoord.SetDoubleArray("ForceCoord3d", j, GooUtilities.VectorToDoubleArray(fHistory[j]));
                        }

                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Every section is read into local collections first, and only at the end are they
        /// assigned to a new Model in one step. Most per-item fields are guarded with ItemExists
        /// and get defaults when absent. Counts, node fields, bar end nodes, policy keys and
        /// force-history entries are read without a guard, so those must exist for each index below
        /// their count.
        /// </summary>
        public override bool Read(GH_IReader reader)
        {
            // From here until the final assignment the goo holds no model. If any read below
            // throws, the method exits with Value still null.
            Value = null;
            // An archive without Model_Id gives the model the id -1.
            int modelId = -1;
            if (reader.ItemExists("Model_Id"))
            {
                modelId = reader.GetInt32("Model_Id");
            }

            Storage<Node> newNodes = new Storage<Node>();

            // A missing count and a count of zero both leave the node storage empty.
            if (reader.ItemExists("NumericNodesCount"))
            {
                int nodes_counter = reader.GetInt32("NumericNodesCount");
                if (nodes_counter > 0)
                {
                    for (int i = 0; i < nodes_counter; i++)
                    {
                        // The id, coordinate and name are read without ItemExists, so each must
                        // exist for every index below the stored count.
                        int nodeId = reader.GetInt32("NumericNode_Id", i);
                        Node n = new Node(
                                nodeId,
                                GooUtilities.DoubleArrayToPoint3d(reader.GetDoubleArray("NumericNode_Coord", i))
                            )
                        { Name = reader.GetString("NumericNode_Name", i) };

                        newNodes.Add(n);
                    }
                }
            }

            // For bars, the id, name, compression flag and magnitude are optional and default to
            // -1, empty, false and NaN. Both end nodes are read without a check.
            var newBars = new Storage<Bar>();
            if (reader.ItemExists("BarsCount"))
            {
                int bars_counter = reader.GetInt32("BarsCount");
                if (bars_counter > 0)
                {
                    for (int b = 0; b < bars_counter; b++)
                    {
                        int barId = -1;
                        if (reader.ItemExists("Bar_Id", b))
                        {
                            barId = reader.GetInt32("Bar_Id", b);
                        }
                        string barname = string.Empty;
                        if (reader.ItemExists("Bar_Name", b))
                        {
                            barname = reader.GetString("Bar_Name", b);
                        }
                        bool barinCompression = false;
                        if (reader.ItemExists("Bar_InCompression", b))
                        {
                            barinCompression = reader.GetBoolean("Bar_InCompression", b);
                        }
                        double barmagnitude = double.NaN;
                        if (reader.ItemExists("Bar_Magnitude", b))
                        {
                            barmagnitude = reader.GetDouble("Bar_Magnitude", b);
                        }
                        // End nodes are rebuilt as new Node objects from the stored id and
                        // coordinate. Their names are not stored, so they come back without the
                        // names the original nodes had.
                        Node bar_formA = new Node(
                                        reader.GetInt32("Bar_FormA_Id", b),
                                        GooUtilities.DoubleArrayToPoint3d(reader.GetDoubleArray("Bar_FormA_Coord", b))
                                    );
                        Node bar_formB = new Node(
                                        reader.GetInt32("Bar_FormB_Id", b),
                                        GooUtilities.DoubleArrayToPoint3d(reader.GetDoubleArray("Bar_FormB_Coord", b))
                                    );
                        // _isInCompression and _magnitude are set directly, so whatever the Bar
                        // constructor would derive for these is replaced by the stored values.
                        Bar newBar = new Bar( barId, bar_formA, bar_formB)
                        {
                            Name = barname,
                            _isInCompression = barinCompression,
                            _magnitude = barmagnitude
                        };
                        newBars.Add(newBar);
                    }
                }
            }

            // Force fields default to -1, empty string, false, the origin point and a default
            // vector when their keys are absent.
            var newForces = new Storage<Force>();
            if (reader.ItemExists("ForcesCount"))
            {
                int forces_counter = reader.GetInt32("ForcesCount");
                if (forces_counter > 0)
                {
                    for (int f = 0; f < forces_counter; f++)
                    {
                        int forceId = -1;
                        if (reader.ItemExists("Force_Id", f))
                        {
                            forceId = reader.GetInt32("Force_Id", f);
                        }
                        string forcename = string.Empty;
                        if (reader.ItemExists("Force_Name", f))
                        {
                            forcename = reader.GetString("Force_Name", f);
                        }
                        bool forceisPushing = false;
                        if (reader.ItemExists("Force_IsPushing", f))
                        {
                            forceisPushing = reader.GetBoolean("Force_IsPushing", f);
                        }
                        int forceAnchorid = -1;
                        if (reader.ItemExists("Force_Anchor_Id", f))
                        {
                            forceAnchorid = reader.GetInt32("Force_Anchor_Id", f);
                        }
                        string forceAnchorname = string.Empty;
                        if (reader.ItemExists("Force_Anchor_Name", f))
                        {
                            forceAnchorname = reader.GetString("Force_Anchor_Name", f);
                        }
                        Point3d forceAnchorCoord = new Point3d();
                        if (reader.ItemExists("Force_Coord", f))
                        {
                            forceAnchorCoord = GooUtilities.DoubleArrayToPoint3d(reader.GetDoubleArray("Force_Coord", f));
                        }
                        GeometryLib.Vector forceVec = new GeometryLib.Vector();
                        if (reader.ItemExists("Force_Vector", f))
                        {
                            forceVec = GooUtilities.DoubleArrayToVector(reader.GetDoubleArray("Force_Vector", f));
                        }
                        // A force is kept only when both ids are non-negative. For example, a
                        // force saved without an anchor still has Force_Id 5, but its anchor id
                        // stays -1, so it is left out and the count read back is smaller than the
                        // count written.
                        if (forceId >= 0 && forceAnchorid >= 0)
                        {
                            // A new anchor Node is built from the stored id, coordinate and name.
                            // Forces that share an anchor in the saved model therefore get
                            // separate Node objects after loading.
                            Force newForce = new Force(forceId,
                                forceVec,
                                new Node(forceAnchorid, forceAnchorCoord) { Name = forceAnchorname },
                                forceisPushing)
                            { Name = forcename };

                            newForces.Add(newForce);
                        }
                    }
                }
            }
            // Each of the six domain arrays is set to null when its count key is missing. That
            // null is what the combined check below tests.
            Domain newDomain;
            Point3d[] newDomain_in;
            if (reader.ItemExists("DesignDomain_PointsInCount"))
            {
                int counter_designDomain_PointsIn = reader.GetInt32("DesignDomain_PointsInCount");
                newDomain_in = new Point3d[counter_designDomain_PointsIn];
                for (int i = 0; i < counter_designDomain_PointsIn; i++)
                {
                    newDomain_in[i] = GooUtilities.DoubleArrayToPoint3d(reader.GetDoubleArray("DesignDomain_PointsIn", i));
                }
            }
            else
                newDomain_in = null;

            Point3d[] newDomain_out;
            if (reader.ItemExists("DesignDomain_PointsOutCount"))
            {
                int counter_designDomain_PointsOut = reader.GetInt32("DesignDomain_PointsOutCount");
                newDomain_out = new Point3d[counter_designDomain_PointsOut];
                for (int i = 0; i < counter_designDomain_PointsOut; i++)
                {
                    newDomain_out[i] = GooUtilities.DoubleArrayToPoint3d(reader.GetDoubleArray("DesignDomain_PointsOut", i));
                }
            }
            else
                newDomain_out = null;
            LineCurve[] newDomain_segmentsIn;
            if (reader.ItemExists("DesignDomain_SegmentsInCount"))
            {
                int counter_designDomain_SegmentsIn = reader.GetInt32("DesignDomain_SegmentsInCount");
                // The array is sized from the stored count and then filled by index, so every
                // index below the count must have a stored entry.
                newDomain_segmentsIn = new LineCurve[counter_designDomain_SegmentsIn];
                for (int i = 0; i < counter_designDomain_SegmentsIn; i++)
                {
                    newDomain_segmentsIn[i] = GH_Convert.ByteArrayToCommonObject<LineCurve>(reader.GetByteArray("DesignDomain_SegmentsIn", i));
                }
            }
            else
                newDomain_segmentsIn = null;
            LineCurve[] newDomain_segmentsOut;
            if (reader.ItemExists("DesignDomain_SegmentsOutCount"))
            {
                int counter_designDomain_SegmentsOut = reader.GetInt32("DesignDomain_SegmentsOutCount");
                newDomain_segmentsOut = new LineCurve[counter_designDomain_SegmentsOut];
                for (int i = 0; i < counter_designDomain_SegmentsOut; i++)
                {
                    newDomain_segmentsOut[i] = GH_Convert.ByteArrayToCommonObject<LineCurve>(reader.GetByteArray("DesignDomain_SegmentsOut", i));
                }
            }
            else
                newDomain_segmentsOut = null;
            Curve[] newDomain_regionsIn;
            if (reader.ItemExists("DesignDomain_RegionsInCount"))
            {
                int counter_designDomain_RegionsIn = reader.GetInt32("DesignDomain_RegionsInCount");
                newDomain_regionsIn = new Curve[counter_designDomain_RegionsIn];
                for (int i = 0; i < counter_designDomain_RegionsIn; i++)
                {
                    newDomain_regionsIn[i] = GH_Convert.ByteArrayToCommonObject<Curve>(reader.GetByteArray("DesignDomain_RegionsIn", i));
                }
            }
            else
                newDomain_regionsIn = null;
            Curve[] newDomain_regionsOut;
            if (reader.ItemExists("DesignDomain_RegionsOutCount"))
            {
                int counter_designDomain_RegionsOut = reader.GetInt32("DesignDomain_RegionsOutCount");
                newDomain_regionsOut = new Curve[counter_designDomain_RegionsOut];
                for (int i = 0; i < counter_designDomain_RegionsOut; i++)
                {
                    newDomain_regionsOut[i] = GH_Convert.ByteArrayToCommonObject<Curve>(reader.GetByteArray("DesignDomain_RegionsOut", i));
                }
            }
            else
                newDomain_regionsOut = null;

            // All six arrays must be present to build a Domain. For example, if the saved domain
            // had PointsIn and PointsOut but null segment arrays, only four counts exist and the
            // model loads with no design domain. The final false argument is passed on to the
            // Domain constructor as written.
            if (newDomain_in != null && newDomain_out != null && newDomain_segmentsIn != null
                && newDomain_segmentsOut != null && newDomain_regionsIn != null && newDomain_regionsOut != null)
                newDomain = new Domain(newDomain_in, newDomain_out,
                    newDomain_segmentsIn, newDomain_segmentsOut,
                    newDomain_regionsIn, newDomain_regionsOut, false);
            else
                newDomain = null;

            // The interim indices are read in stored order. With no count key the list stays
            // empty, which matches a model saved with zero interim forces.
            var newTemp = new List<int>();
            if (reader.ItemExists("TempForcesCount"))
            {
                int counter_tempForce_Index = reader.GetInt32("TempForcesCount");
                for (int i = 0; i < counter_tempForce_Index; i++)
                {
                    newTemp.Add(reader.GetInt32("TempForce_Index", i));
                }
            }

            // Initial forces use the same defaults and the same id filter as the main force list,
            // under the InitialForce_ keys.
            var newInitialForces = new List<Force>();
            if (reader.ItemExists("InitialForcesCount"))
            {
                int forces_counter = reader.GetInt32("InitialForcesCount");
                if (forces_counter > 0)
                {
                    for (int f = 0; f < forces_counter; f++)
                    {
                        int forceId = -1;
                        if (reader.ItemExists("InitialForce_Id", f))
                        {
                            forceId = reader.GetInt32("InitialForce_Id", f);
                        }
                        string forcename = string.Empty;
                        if (reader.ItemExists("InitialForce_Name", f))
                        {
                            forcename = reader.GetString("InitialForce_Name", f);
                        }
                        bool forceisPushing = false;
                        if (reader.ItemExists("InitialForce_IsPushing", f))
                        {
                            forceisPushing = reader.GetBoolean("InitialForce_IsPushing", f);
                        }
                        int forceAnchorid = -1;
                        if (reader.ItemExists("InitialForce_Anchor_Id", f))
                        {
                            forceAnchorid = reader.GetInt32("InitialForce_Anchor_Id", f);
                        }
                        string forceAnchorname = string.Empty;
                        if (reader.ItemExists("InitialForce_Anchor_Name", f))
                        {
                            forceAnchorname = reader.GetString("InitialForce_Anchor_Name", f);
                        }
                        Point3d forceAnchorCoord = new Point3d();
                        if (reader.ItemExists("InitialForce_Coord", f))
                        {
                            forceAnchorCoord = GooUtilities.DoubleArrayToPoint3d(reader.GetDoubleArray("InitialForce_Coord", f));
                        }
                        GeometryLib.Vector forceVec = new GeometryLib.Vector();
                        if (reader.ItemExists("InitialForce_Vector", f))
                        {
                            forceVec = GooUtilities.DoubleArrayToVector(reader.GetDoubleArray("InitialForce_Vector", f));
                        }
                        // As with the main forces, an initial force whose anchor id was never
                        // written is left out of the rebuilt list.
                        if (forceId >= 0 && forceAnchorid >= 0)
                        {
                            Force newForce = new Force(forceId,
                                forceVec,
                                new Node(forceAnchorid, forceAnchorCoord) { Name = forceAnchorname },
                                forceisPushing)
                            { Name = forcename };

                            newInitialForces.Add(newForce);
                        }
                    }
                }
            }

            // Each stored byte array is turned back into a LineCurve.
            var newRhinoBars = new List<LineCurve>();
            if (reader.ItemExists("RhinoBarsCount"))
            {
                int counter_rhinoBars = reader.GetInt32("RhinoBarsCount");
                for (int i = 0; i < counter_rhinoBars; i++)
                {
                    newRhinoBars.Add(GH_Convert.ByteArrayToCommonObject<LineCurve>(reader.GetByteArray("RhinoBar", i)));
                }
            }

            // Each entry rebuilds one PolicyHistory. It is made of a Policy, with its force
            // selection, node placement, force indeterminacies, entropy rate and constraint, plus
            // the force set, point and entropy rate actually applied. Any part whose keys are
            // missing falls back to null, Undefined or a default object.
            var newPoliciesHistory = new Dictionary<int, PolicyHistory>();
            if (reader.ItemExists("PoliciesHistoryCount"))
            {
                int PoliciesHistorycount = reader.GetInt32("PoliciesHistoryCount");

                if (PoliciesHistorycount > 0)
                {
                    for (int i = 0; i < PoliciesHistorycount; i++)
                    {
                        // When the key is missing, the rate stays Undefined instead of going
                        // through RemapEntropyRate.
                        EntropyRate entropyRate = EntropyRate.Undefined;
                        if (reader.ItemExists("EntropyRate", i))
                        {
                            entropyRate = TransformationHelper.RemapEntropyRate(reader.GetInt32("EntropyRate", i));
                        }

                        NodePlacement nodePlacement = null;
                        NodePlacementRule nodePlacementRule = NodePlacementRule.Undefined;
                        if (reader.ItemExists("NodePlacementRule", i))
                        {
                            nodePlacementRule = TransformationHelper.RemapNodePlacementRule(reader.GetInt32("NodePlacementRule", i));
                        }

                        // Clearance distance is read before branching because the Random,
                        // UserSelectedParam, NoNode and fallback branches all use it. When absent
                        // it stays NaN.
                        double clearanceDistance = double.NaN;
                        if (reader.ItemExists("ClearanceDistance", i))
                        {
                            clearanceDistance = reader.GetDouble("ClearanceDistance", i);
                        }

                        // With an Undefined rule, nodePlacement stays null in the rebuilt Policy.
                        if (nodePlacementRule != NodePlacementRule.Undefined)
                        {
                            // Each rule has its own constructor. UserSelectedPt takes only the
                            // referenced point; Random takes the clearance and seed, defaulting to
                            // -1; UserSelectedParam takes the clearance and t parameter; NoNode
                            // takes the rule, clearance and angle. Values missing from the archive
                            // pass in as NaN, -1 or the origin.
                            if (nodePlacementRule == NodePlacementRule.UserSelectedPt)
                            {
                                Point3d nodePlacementReferencedPoint = new Point3d();
                                if (reader.ItemExists("NodePlacementReferencedPoint", i))
                                {
                                    nodePlacementReferencedPoint = GooUtilities.DoubleArrayToPoint3d(reader.GetDoubleArray("NodePlacementReferencedPoint", i));
                                }
                                nodePlacement = new NodePlacement(nodePlacementReferencedPoint);
                            }
                            else if (nodePlacementRule == NodePlacementRule.Random)
                            {
                                int nodePlacementSeedNumber = -1;
                                if (reader.ItemExists("NodePlacementSeedNumber", i))
                                {
                                    nodePlacementSeedNumber = reader.GetInt32("NodePlacementSeedNumber", i);
                                }
                                nodePlacement = new NodePlacement(clearanceDistance, nodePlacementSeedNumber);
                            }
                            else if (nodePlacementRule == NodePlacementRule.UserSelectedParam)
                            {
                                double tParameter = double.NaN;
                                if (reader.ItemExists("tParameter", i))
                                {
                                    tParameter = reader.GetDouble("tParameter", i);
                                }
                                nodePlacement = new NodePlacement(clearanceDistance, tParameter);
                            }
                            else if (nodePlacementRule == NodePlacementRule.NoNode)
                            {
                                double angle = double.NaN;
                                if (reader.ItemExists("Angle", i))
                                {
                                    angle = reader.GetDouble("Angle", i);
                                }
                                nodePlacement = new NodePlacement(nodePlacementRule, clearanceDistance, angle);
                            }
                            else
                            {
                                // For every other defined rule, the constructor depends on whether
                                // a clearance was stored. For example, a NaN clearance picks the
                                // one-argument constructor, and a stored 0.5 picks the
                                // two-argument one.
                                if (double.IsNaN(clearanceDistance))
                                {
                                    nodePlacement = new NodePlacement(nodePlacementRule);
                                }
                                else
                                {
                                    nodePlacement = new NodePlacement(nodePlacementRule, clearanceDistance);
                                }
                            }
                        }

                        // forceSelection stays null unless the combined check further below
                        // passes.
                        ForceSelection forceSelection = null;
                        ForceSelectionRule forceSelectionRule = ForceSelectionRule.Undefined;
                        if (reader.ItemExists("ForceSelectionRule", i))
                        {
                            forceSelectionRule = TransformationHelper.RemapForceSelectionRule(reader.GetInt32("ForceSelectionRule", i));
                        }

                        // The set type and configuration are remapped through the same helpers
                        // used for the explicit and actual force sets.
                        ForceSetType forceSetType = ForceSetType.Undefined;
                        if (reader.ItemExists("ForcesetType", i))
                        {
                            forceSetType = TransformationHelper.RemapForceSetType(reader.GetInt32("ForcesetType", i));
                        }
                        TopologicalConfiguration topologicalConfiguration = TopologicalConfiguration.Undefined;
                        if (reader.ItemExists("TopoConfiguration", i))
                        {
                            topologicalConfiguration = TransformationHelper.RemapTopologicalConfiguration(reader.GetInt32("TopoConfiguration", i));
                        }

                        // The flip flag defaults to false and the seed to -1. Only some
                        // ForceSelection constructors below take them.
                        bool flipForces = false;
                        if (reader.ItemExists("FlipForces", i))
                        {
                            flipForces = reader.GetBoolean("FlipForces", i);
                        }
                        int forceSelectionSeedNumber = -1;
                        if (reader.ItemExists("ForceSelectionSeedNumber", i))
                        {
                            forceSelectionSeedNumber = reader.GetInt32("ForceSelectionSeedNumber", i);
                        }

                        // forceSet starts as a default ForceSet. It is replaced only under
                        // ManuallyExplicit with a Monomial, Binomial or Trinomial manual type; any
                        // other manual type keeps the default.
                        ForceSet forceSet = new ForceSet();
                        if (forceSelectionRule == ForceSelectionRule.ManuallyExplicit)
                        {
                            ForceSetType forceSetTypeManual = ForceSetType.Undefined;
                            if (reader.ItemExists("ForceSet_Type", i))
                            {
                                forceSetTypeManual = TransformationHelper.RemapForceSetType(reader.GetInt32("ForceSet_Type", i));
                            }

                            TopologicalConfiguration configurationManual = TopologicalConfiguration.Undefined;
                            if (reader.ItemExists("ForceSet_Configuration", i))
                            {
                                configurationManual = TransformationHelper.RemapTopologicalConfiguration(reader.GetInt32("ForceSet_Configuration", i));
                            }

                            // The three explicit forces are read field by field with the
                            // ForceSet_F1 to F3 keys, each falling back to -1, empty, false, the
                            // origin point or a default vector. A slot that was null at write time
                            // has no keys and so reads as all defaults.
                            int forceF1Id = -1;
                            if (reader.ItemExists("ForceSet_F1_Id", i))
                            {
                                forceF1Id = reader.GetInt32("ForceSet_F1_Id", i);
                            }
                            string forceF1name = string.Empty;
                            if (reader.ItemExists("ForceSet_F1_Name", i))
                            {
                                forceF1name = reader.GetString("ForceSet_F1_Name", i);
                            }
                            bool forceF1isPushing = false;
                            if (reader.ItemExists("ForceSet_F1_IsPushing", i))
                            {
                                forceF1isPushing = reader.GetBoolean("ForceSet_F1_IsPushing", i);
                            }
                            int forceAnchorF1id = -1;
                            if (reader.ItemExists("ForceSet_F1_Anchor_Id", i))
                            {
                                forceAnchorF1id = reader.GetInt32("ForceSet_F1_Anchor_Id", i);
                            }
                            string forceAnchorF1name = string.Empty;
                            if (reader.ItemExists("ForceSet_F1_Anchor_Name", i))
                            {
                                forceAnchorF1name = reader.GetString("ForceSet_F1_Anchor_Name", i);
                            }
                            Point3d forceAnchorF1Coord = new Point3d();
                            if (reader.ItemExists("ForceSet_F1_Coord", i))
                            {
                                forceAnchorF1Coord = GooUtilities.DoubleArrayToPoint3d(reader.GetDoubleArray("ForceSet_F1_Coord", i));
                            }
                            GeometryLib.Vector forceF1Vec = new GeometryLib.Vector();
                            if (reader.ItemExists("ForceSet_F1_Vector", i))
                            {
                                forceF1Vec = GooUtilities.DoubleArrayToVector(reader.GetDoubleArray("ForceSet_F1_Vector", i));
                            }

                            int forceF2Id = -1;
                            if (reader.ItemExists("ForceSet_F2_Id", i))
                            {
                                forceF2Id = reader.GetInt32("ForceSet_F2_Id", i);
                            }
                            string forceF2name = string.Empty;
                            if (reader.ItemExists("ForceSet_F2_Name", i))
                            {
                                forceF2name = reader.GetString("ForceSet_F2_Name", i);
                            }
                            bool forceF2isPushing = false;
                            if (reader.ItemExists("ForceSet_F2_IsPushing", i))
                            {
                                forceF2isPushing = reader.GetBoolean("ForceSet_F2_IsPushing", i);
                            }
                            int forceAnchorF2id = -1;
                            if (reader.ItemExists("ForceSet_F2_Anchor_Id", i))
                            {
                                forceAnchorF2id = reader.GetInt32("ForceSet_F2_Anchor_Id", i);
                            }
                            string forceAnchorF2name = string.Empty;
                            if (reader.ItemExists("ForceSet_F2_Anchor_Name", i))
                            {
                                forceAnchorF2name = reader.GetString("ForceSet_F2_Anchor_Name", i);
                            }
                            Point3d forceAnchorF2Coord = new Point3d();
                            if (reader.ItemExists("ForceSet_F2_Coord", i))
                            {
                                forceAnchorF2Coord = GooUtilities.DoubleArrayToPoint3d(reader.GetDoubleArray("ForceSet_F2_Coord", i));
                            }
                            GeometryLib.Vector forceF2Vec = new GeometryLib.Vector();
                            if (reader.ItemExists("ForceSet_F2_Vector", i))
                            {
                                forceF2Vec = GooUtilities.DoubleArrayToVector(reader.GetDoubleArray("ForceSet_F2_Vector", i));
                            }
                            int forceF3Id = -1;
                            if (reader.ItemExists("ForceSet_F3_Id", i))
                            {
                                forceF3Id = reader.GetInt32("ForceSet_F3_Id", i);
                            }
                            string forceF3name = string.Empty;
                            if (reader.ItemExists("ForceSet_F3_Name", i))
                            {
                                forceF3name = reader.GetString("ForceSet_F3_Name", i);
                            }
                            bool forceF3isPushing = false;
                            if (reader.ItemExists("ForceSet_F3_IsPushing", i))
                            {
                                forceF3isPushing = reader.GetBoolean("ForceSet_F3_IsPushing", i);
                            }
                            int forceAnchorF3id = -1;
                            if (reader.ItemExists("ForceSet_F3_Anchor_Id", i))
                            {
                                forceAnchorF3id = reader.GetInt32("ForceSet_F3_Anchor_Id", i);
                            }
                            string forceAnchorF3name = string.Empty;
                            if (reader.ItemExists("ForceSet_F3_Anchor_Name", i))
                            {
                                forceAnchorF3name = reader.GetString("ForceSet_F3_Anchor_Name", i);
                            }
                            Point3d forceAnchorF3Coord = new Point3d();
                            if (reader.ItemExists("ForceSet_F3_Coord", i))
                            {
                                forceAnchorF3Coord = GooUtilities.DoubleArrayToPoint3d(reader.GetDoubleArray("ForceSet_F3_Coord", i));
                            }
                            GeometryLib.Vector forceF3Vec = new GeometryLib.Vector();
                            if (reader.ItemExists("ForceSet_F3_Vector", i))
                            {
                                forceF3Vec = GooUtilities.DoubleArrayToVector(reader.GetDoubleArray("ForceSet_F3_Vector", i));
                            }

                            // Each force is built in its own try. If a Force or Node constructor
                            // throws, for example on defaulted values, that slot stays null and
                            // the other slots are still built.
                            Force monomialForce = null;
                            Force binomialForce = null;
                            Force trinomialForce = null;

                            try
                            {
                                monomialForce = new Force(forceF1Id,
                                forceF1Vec,
                                new Node(forceAnchorF1id, forceAnchorF1Coord) { Name = forceAnchorF1name },
                                forceF1isPushing)
                                { Name = forceF1name };
                            }
                            catch { }
                            try
                            {
                                binomialForce = new Force(forceF2Id,
                                forceF2Vec,
                                new Node(forceAnchorF2id, forceAnchorF2Coord) { Name = forceAnchorF2name },
                                forceF2isPushing)
                                { Name = forceF2name };
                            }
                            catch { }
                            try
                            {
                                trinomialForce = new Force(forceF3Id,
                                forceF3Vec,
                                new Node(forceAnchorF3id, forceAnchorF3Coord) { Name = forceAnchorF3name },
                                forceF3isPushing)
                                { Name = forceF3name };
                            }
                            catch { }

                            // Binomial uses the first two forces and Trinomial uses all three,
                            // each together with the manual configuration. A slot left null by a
                            // failed construction is passed on as null.
                            if (forceSetTypeManual == ForceSetType.Monomial)
                            {
                                forceSet = new ForceSet(monomialForce);
                            }
                            else if (forceSetTypeManual == ForceSetType.Binomial)
                            {
                                forceSet = new ForceSet(monomialForce, binomialForce, configurationManual);
                            }
                            else if (forceSetTypeManual == ForceSetType.Trinomial)
                            {
                                forceSet = new ForceSet(monomialForce, binomialForce, trinomialForce, configurationManual);
                            }
                        }

                        // A ForceSelection exists only when the rule, set type and configuration
                        // are all defined, and otherwise stays null in the Policy. The manually
                        // built forceSet is used only for the ManuallyExplicit branch below.
                        if (forceSelectionRule != ForceSelectionRule.Undefined &&
                            forceSetType != ForceSetType.Undefined &&
                            topologicalConfiguration != TopologicalConfiguration.Undefined)
                        {
                            if (forceSelectionRule == ForceSelectionRule.ManuallyExplicit)
                            {
                                // The explicit set is used as it is; the separately stored set
                                // type and configuration only decide whether this block is
                                // reached.
                                forceSelection = new ForceSelection(forceSet);
                            }
                            else if (forceSelectionRule == ForceSelectionRule.ProximityToUserSelectedPoint)
                            {
                                Point3d forceSelectionReferencedPoint = new Point3d();
                                if (reader.ItemExists("ForceSelectionReferencedPoint", i))
                                {
                                    forceSelectionReferencedPoint = GooUtilities.DoubleArrayToPoint3d(reader.GetDoubleArray("ForceSelectionReferencedPoint", i));
                                }
                                // The referenced point defaults to the origin when the key is
                                // missing, because the write of that point may have been skipped.
                                forceSelection = new ForceSelection(forceSetType, topologicalConfiguration, forceSelectionReferencedPoint, flipForces);
                            }
                            else if (forceSelectionRule == ForceSelectionRule.Random)
                            {
                                // The seed is -1 when the key was not stored.
                                forceSelection = new ForceSelection(forceSelectionRule, forceSetType, topologicalConfiguration, forceSelectionSeedNumber, flipForces);
                            }
                            else if (forceSelectionRule == ForceSelectionRule.IndexExplicit && reader.ItemExists("ForceSetID", i))
                            {
                                // This branch also needs ForceSetID in the archive. An
                                // IndexExplicit entry without it falls through to the general
                                // constructor below, without the id.
                                forceSelection = new ForceSelection(forceSetType, topologicalConfiguration, reader.GetDouble("ForceSetID", i));
                            }
                            else
                            {
                                // Every other defined rule, including IndexExplicit without a
                                // stored id, uses the constructor that takes the rule, set type,
                                // configuration and flip flag.
                                forceSelection = new ForceSelection(forceSelectionRule, forceSetType, topologicalConfiguration, flipForces);
                            }
                        }

                        // Stays null unless both the rule and the magnitudes array were stored.
                        ForceIndeterminacies forceIndeterminacies = null;

                        ForceIndeterminaciesRule forceIndeterminaciesRule = ForceIndeterminaciesRule.Undefined;
                        if (reader.ItemExists("ForceIndeterminaciesRule", i))
                        {
                            forceIndeterminaciesRule = TransformationHelper.RemapForceIndeterminaciesRule(reader.GetInt32("ForceIndeterminaciesRule", i));
                        }

                        double[] forceIndeterminaciesMagnitudes = null;

                        if (reader.ItemExists("ForceIndeterminacies_Magnitudes", i))
                        {
                            forceIndeterminaciesMagnitudes = reader.GetDoubleArray("ForceIndeterminacies_Magnitudes", i);
                        }

                        double forceIndeterminacies_bounds = double.NaN;
                        if (reader.ItemExists("ForceIndeterminacies_Bounds", i))
                        {
                            forceIndeterminacies_bounds = reader.GetDouble("ForceIndeterminacies_Bounds", i);
                        }

                        int forceIndeterminacies_seedNumber = -1;
                        if (reader.ItemExists("ForceIndeterminacies_SeedNumber", i))
                        {
                            forceIndeterminacies_seedNumber = reader.GetInt32("ForceIndeterminacies_SeedNumber", i);
                        }

                        if (forceIndeterminaciesRule != ForceIndeterminaciesRule.Undefined && forceIndeterminaciesMagnitudes != null)
                        {

                            // Only the first two magnitudes are used. A stored array with fewer
                            // than two entries would throw here, and Value would then remain null.
                            forceIndeterminacies = new ForceIndeterminacies(forceIndeterminaciesMagnitudes[0], forceIndeterminaciesMagnitudes[1]);
                            forceIndeterminacies.forceIndeterminaciesRule = forceIndeterminaciesRule;

                            // The bound and seed are assigned even when their keys were missing,
                            // so a missing bound sets NaN and a missing seed sets -1.
                            try
                            {
                                forceIndeterminacies.bound = forceIndeterminacies_bounds;
                            }
                            catch { }
                            try
                            {
                                forceIndeterminacies.seedNumber = forceIndeterminacies_seedNumber;
                            }
                            catch { }
                        }
                        // The constraint starts as a default TransformationConstraint, not null. A
                        // step saved without a constraint therefore gets a default object in its
                        // Policy.
                        TransformationConstraint constraint = new TransformationConstraint();
                        ConstraintType constraintType = ConstraintType.Undefined;
                        if (reader.ItemExists("TransformationConstraint", i))
                        {
                            constraintType = TransformationHelper.RemapTransformationConstraint(reader.GetInt32("TransformationConstraint", i));
                        }

                        // Both limits are read whatever the constraint type, but they are used
                        // only in the BoundedBarLengths branch. Missing limits pass in as NaN.
                        double minimumLength = double.NaN;
                        if (reader.ItemExists("MinLength", i))
                        {
                            minimumLength = reader.GetDouble("MinLength", i);
                        }
                        double maximumLength = double.NaN;
                        if (reader.ItemExists("MaxLength", i))
                        {
                            maximumLength = reader.GetDouble("MaxLength", i);
                        }

                        if (constraintType != ConstraintType.Undefined)
                        {

                            if (constraintType == ConstraintType.BoundedBarLengths)
                            {
                                constraint = new TransformationConstraint(constraintType, minimumLength, maximumLength);
                            }
                            else if (constraintType == ConstraintType.PredefinedBars)
                            {
                                // Write stores PredefinedLengths for every PredefinedBars
                                // constraint, so the array is expected here. If it is absent,
                                // ToList is called on null.
                                double[] predefinedLengths = null;
                                if (reader.ItemExists("PredefinedLengths", i))
                                {
                                    predefinedLengths = reader.GetDoubleArray("PredefinedLengths", i);
                                }
                                constraint = new TransformationConstraint(predefinedLengths.ToList());
                            }
                            else if (constraintType == ConstraintType.EqualBarLengths)
                            {
                                throw new NotImplementedException();
                            }
                            else if (constraintType == ConstraintType.BarAngles)
                            {
                                throw new NotImplementedException();
                            }

                        }

                        // The actual force set is rebuilt with the same pattern as the explicit
                        // set, but without depending on any rule, because Write stores it on every
                        // non-null step. The Actual_ keys keep it apart from the policy's own set.
                        ForceSet actualforceSet = new ForceSet();
                        ForceSetType actualforceSetType = ForceSetType.Undefined;
                        if (reader.ItemExists("Actual_ForceSet_Type", i))
                        {
                            actualforceSetType = TransformationHelper.RemapForceSetType(reader.GetInt32("Actual_ForceSet_Type", i));
                        }
                        TopologicalConfiguration actualconfiguration = TopologicalConfiguration.Undefined;
                        if (reader.ItemExists("Actual_ForceSet_Configuration", i))
                        {
                            actualconfiguration = TransformationHelper.RemapTopologicalConfiguration(reader.GetInt32("Actual_ForceSet_Configuration", i));
                        }

                        int actualforceF1Id = -1;
                        if (reader.ItemExists("Actual_ForceSet_F1_Id", i))
                        {
                            actualforceF1Id = reader.GetInt32("Actual_ForceSet_F1_Id", i);
                        }
                        string actualforceF1name = string.Empty;
                        if (reader.ItemExists("Actual_ForceSet_F1_Name", i))
                        {
                            actualforceF1name = reader.GetString("Actual_ForceSet_F1_Name", i);
                        }
                        bool actualforceF1isPushing = false;
                        if (reader.ItemExists("Actual_ForceSet_F1_IsPushing", i))
                        {
                            actualforceF1isPushing = reader.GetBoolean("Actual_ForceSet_F1_IsPushing", i);
                        }
                        int actualforceAnchorF1id = -1;
                        if (reader.ItemExists("Actual_ForceSet_F1_Anchor_Id", i))
                        {
                            actualforceAnchorF1id = reader.GetInt32("Actual_ForceSet_F1_Anchor_Id", i);
                        }
                        string actualforceAnchorF1name = string.Empty;
                        if (reader.ItemExists("Actual_ForceSet_F1_Anchor_Name", i))
                        {
                            actualforceAnchorF1name = reader.GetString("Actual_ForceSet_F1_Anchor_Name", i);
                        }
                        Point3d actualforceAnchorF1Coord = new Point3d();
                        if (reader.ItemExists("Actual_ForceSet_F1_Coord", i))
                        {
                            actualforceAnchorF1Coord = GooUtilities.DoubleArrayToPoint3d(reader.GetDoubleArray("Actual_ForceSet_F1_Coord", i));
                        }
                        GeometryLib.Vector actualforceF1Vec = new GeometryLib.Vector();
                        if (reader.ItemExists("Actual_ForceSet_F1_Vector", i))
                        {
                            actualforceF1Vec = GooUtilities.DoubleArrayToVector(reader.GetDoubleArray("Actual_ForceSet_F1_Vector", i));
                        }

                        int actualforceF2Id = -1;
                        if (reader.ItemExists("Actual_ForceSet_F2_Id", i))
                        {
                            actualforceF2Id = reader.GetInt32("Actual_ForceSet_F2_Id", i);
                        }
                        string actualforceF2name = string.Empty;
                        if (reader.ItemExists("Actual_ForceSet_F2_Name", i))
                        {
                            actualforceF2name = reader.GetString("Actual_ForceSet_F2_Name", i);
                        }
                        bool actualforceF2isPushing = false;
                        if (reader.ItemExists("Actual_ForceSet_F2_IsPushing", i))
                        {
                            actualforceF2isPushing = reader.GetBoolean("Actual_ForceSet_F2_IsPushing", i);
                        }
                        int actualforceAnchorF2id = -1;
                        if (reader.ItemExists("Actual_ForceSet_F2_Anchor_Id", i))
                        {
                            actualforceAnchorF2id = reader.GetInt32("Actual_ForceSet_F2_Anchor_Id", i);
                        }
                        string actualforceAnchorF2name = string.Empty;
                        if (reader.ItemExists("Actual_ForceSet_F2_Anchor_Name", i))
                        {
                            actualforceAnchorF2name = reader.GetString("Actual_ForceSet_F2_Anchor_Name", i);
                        }
                        Point3d actualforceAnchorF2Coord = new Point3d();
                        if (reader.ItemExists("Actual_ForceSet_F2_Coord", i))
                        {
                            actualforceAnchorF2Coord = GooUtilities.DoubleArrayToPoint3d(reader.GetDoubleArray("Actual_ForceSet_F2_Coord", i));
                        }
                        GeometryLib.Vector actualforceF2Vec = new GeometryLib.Vector();
                        if (reader.ItemExists("Actual_ForceSet_F2_Vector", i))
                        {
                            actualforceF2Vec = GooUtilities.DoubleArrayToVector(reader.GetDoubleArray("Actual_ForceSet_F2_Vector", i));
                        }
                        int actualforceF3Id = -1;
                        if (reader.ItemExists("Actual_ForceSet_F3_Id", i))
                        {
                            actualforceF3Id = reader.GetInt32("Actual_ForceSet_F3_Id", i);
                        }
                        string actualforceF3name = string.Empty;
                        if (reader.ItemExists("Actual_ForceSet_F3_Name", i))
                        {
                            actualforceF3name = reader.GetString("Actual_ForceSet_F3_Name", i);
                        }
                        bool actualforceF3isPushing = false;
                        if (reader.ItemExists("Actual_ForceSet_F3_IsPushing", i))
                        {
                            actualforceF3isPushing = reader.GetBoolean("Actual_ForceSet_F3_IsPushing", i);
                        }
                        int actualforceAnchorF3id = -1;
                        if (reader.ItemExists("Actual_ForceSet_F3_Anchor_Id", i))
                        {
                            actualforceAnchorF3id = reader.GetInt32("Actual_ForceSet_F3_Anchor_Id", i);
                        }
                        string actualforceAnchorF3name = string.Empty;
                        if (reader.ItemExists("Actual_ForceSet_F3_Anchor_Name", i))
                        {
                            actualforceAnchorF3name = reader.GetString("Actual_ForceSet_F3_Anchor_Name", i);
                        }
                        Point3d actualforceAnchorF3Coord = new Point3d();
                        if (reader.ItemExists("Actual_ForceSet_F3_Coord", i))
                        {
                            actualforceAnchorF3Coord = GooUtilities.DoubleArrayToPoint3d(reader.GetDoubleArray("Actual_ForceSet_F3_Coord", i));
                        }
                        GeometryLib.Vector actualforceF3Vec = new GeometryLib.Vector();
                        if (reader.ItemExists("Actual_ForceSet_F3_Vector", i))
                        {
                            actualforceF3Vec = GooUtilities.DoubleArrayToVector(reader.GetDoubleArray("Actual_ForceSet_F3_Vector", i));
                        }

                        Force actualmonomialForce = null;
                        Force actualbinomialForce = null;
                        Force actualtrinomialForce = null;

                        // As with the explicit set, each actual force is built in its own try, and
                        // a failed constructor leaves that slot null.
                        try
                        {
                            actualmonomialForce = new Force(actualforceF1Id,
                            actualforceF1Vec,
                            new Node(actualforceAnchorF1id, actualforceAnchorF1Coord) { Name = actualforceAnchorF1name },
                            actualforceF1isPushing)
                            { Name = actualforceF1name };
                        }
                        catch { }
                        try
                        {
                            actualbinomialForce = new Force(actualforceF2Id,
                            actualforceF2Vec,
                            new Node(actualforceAnchorF2id, actualforceAnchorF2Coord) { Name = actualforceAnchorF2name },
                            actualforceF2isPushing)
                            { Name = actualforceF2name };
                        }
                        catch { }
                        try
                        {
                            actualtrinomialForce = new Force(actualforceF3Id,
                            actualforceF3Vec,
                            new Node(actualforceAnchorF3id, actualforceAnchorF3Coord) { Name = actualforceAnchorF3name },
                            actualforceF3isPushing)
                            { Name = actualforceF3name };
                        }
                        catch { }

                        // An Undefined or unknown actual type keeps the default ForceSet created
                        // above.
                        if (actualforceSetType == ForceSetType.Monomial)
                        {
                            actualforceSet = new ForceSet(actualmonomialForce);
                        }
                        else if (actualforceSetType == ForceSetType.Binomial)
                        {
                            actualforceSet = new ForceSet(actualmonomialForce, actualbinomialForce, actualconfiguration);
                        }
                        else if (actualforceSetType == ForceSetType.Trinomial)
                        {
                            actualforceSet = new ForceSet(actualmonomialForce, actualbinomialForce, actualtrinomialForce, actualconfiguration);
                        }

                        // The applied point defaults to the origin, and the applied entropy rate
                        // to Undefined, when their keys are missing.
                        Point3d actualPoint = new Point3d();
                        if (reader.ItemExists("Actual_Point", i))
                        {
                            actualPoint = GooUtilities.DoubleArrayToPoint3d(reader.GetDoubleArray("Actual_Point", i));
                        }

                        EntropyRate actualEntropy = EntropyRate.Undefined;
                        if (reader.ItemExists("Actual_EntropyRate", i))
                        {
                            // The stored value carries the minus-one offset written by Write, and
                            // RemapEntropyRate is relied on to map it back.
                            actualEntropy = TransformationHelper.RemapEntropyRate(reader.GetInt32("Actual_EntropyRate", i));
                        }

                        // Entries are stored by their saved key through the indexer, so two
                        // indices with the same key leave only the later one. Any Policy part may
                        // be null here: the selection, the placement or the indeterminacies.
                        newPoliciesHistory[reader.GetInt32("PoliciesHistoryInt", i)] = new PolicyHistory(
                            new Policy(forceSelection,
                                        nodePlacement,
                                        forceIndeterminacies,
                                        entropyRate,
                                        constraint),
                            actualforceSet,
                            actualPoint,
                            actualEntropy
                            );
                    }
                }
            }

            // An archive without a force-history count gives an empty dictionary.
            var newForcesHistory = new Dictionary<int, GeometryLib.Vector[]>();
            if (reader.ItemExists("ForcesHistoryCount"))
            {
                int forcesHistoryCount = reader.GetInt32("ForcesHistoryCount");

                if (forcesHistoryCount > 0)
                {
                    for (int i = 0; i < forcesHistoryCount; i++)
                    {
                        // The vector count and the child chunk are fetched without ItemExists.
                        // Every index below the history count must have both, or FindChunk and
                        // GetInt32 fail.
                        int counterFCoord = reader.GetInt32("ForceCoord3dTransformationsCount", i);
                        var readerFCoord = reader.FindChunk("ForceCoord3dTransformations", i);
                        var arrayFCoord = new GeometryLib.Vector[counterFCoord];
                        for (int j = 0; j < counterFCoord; j++)
                        {
                            arrayFCoord[j] = GooUtilities.DoubleArrayToVector(readerFCoord.GetDoubleArray("ForceCoord3d", j));
                        }
                        // The key is read after the vectors, and a duplicate key replaces the
                        // earlier array.
                        newForcesHistory[reader.GetInt32("ForceHistoryInt", i)] = arrayFCoord;
                    }
                }
            }

            // All rebuilt parts are assigned to the Model's fields in one step. _nextElementId is
            // one more than the highest id among nodes, bars, main forces and initial forces. For
            // example, with node ids 0 to 3, bar ids 4 to 8 and force ids 9 and 10, it is 11; with
            // no elements, DefaultIfEmpty gives -1 and the result is 0.
            this.Value = new Model
            {
                _id = modelId,
                _nodes = newNodes,
                _bars = newBars,
                _forces = newForces,
                _designDomain = newDomain,
                _temp = newTemp,
                _initialForces = newInitialForces.ToArray(),
                _rhinoBars = newRhinoBars,
                _policiesHistory = newPoliciesHistory,
                _forcesHistory = newForcesHistory,
                _nextElementId = newNodes.Cast<Element>().Concat(newBars.Cast<Element>()).Concat(newForces.Cast<Element>()).Concat(newInitialForces)
                    .Select(e => e.Id).DefaultIfEmpty(-1).Max() + 1
            };
            // Returns true whenever every read finished without throwing; missing optional keys
            // never make it return false.
            return true;
        }

    }
}
