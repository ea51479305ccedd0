/*
 * Builds one TransformationConstraint for Grasshopper from a constraint ID, with extra inputs that
 * depend on the chosen constraint. When the component is placed and its ID input has no source, it
 * wires a value list into that input. SolveInstance checks the ID, stores it in transfConstraint
 * and reads the bar length bounds, plus the sorted lists of lengths and capacities for predefined
 * bars, but only once those inputs exist. AfterSolveInstance then passes transfConstraint to
 * VariableParameterMaintenance, which adds or rebuilds inputs 1 to 4, so a new choice changes the
 * inputs only after the solve that first sees it.
 */
using Grasshopper.Kernel;
using Grasshopper.Kernel.Parameters;
using Grasshopper.Kernel.Special;
using LibraLib;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace LibraGH.Integration
{
    /// <summary>
    /// Inputs above index 0 are created and removed at runtime. SolveInstance tells which of them
    /// exist only by counting the inputs.
    /// </summary>
    public class ConstructTransformationConstraints : BaseComponent, IGH_VariableParameterComponent
    {
        /// <summary>
        /// Reset to Undefined at each solve and set only when the ID is valid. An invalid ID leaves
        /// Undefined, which matches no branch of VariableParameterMaintenance, so the extra inputs
        /// stay as they are.
        /// </summary>
        private ConstraintType transfConstraint = ConstraintType.Undefined;

        public ConstructTransformationConstraints() : base("Construct Transformation Constraint", "Constraint",
            "Construct a transformation constraint", ComponentCategory.Transform, GH_Exposure.secondary, Properties.Resources.icon_constraints)
        {
        }

        /// <summary>
        /// Only input 0 gets a value list. Its item values 0 and 1 are the IDs that SolveInstance
        /// passes to RemapTransformationConstraint.
        /// </summary>
        public override void AddedToDocument(GH_Document document)
        {
            // adds the list of the transformation constraints
            if (Params.Input[0].SourceCount == 0)
            {
                Attributes.ExpireLayout();
                Attributes.PerformLayout();

                GH_ValueList list_constraint = new GH_ValueList();
                list_constraint.ListItems.Clear();

                list_constraint.ListItems.Add(new GH_ValueListItem("BoundedBarLengths", "0"));
                list_constraint.ListItems.Add(new GH_ValueListItem("PredefinedBars", "1"));

                list_constraint.CreateAttributes();
                list_constraint.NickName = "Transformation Constraint";
                document.AddObject(list_constraint, false);

                Params.Input[0].AddSource(list_constraint);

                PointF tempPivot_constraint = Params.Input[0].Attributes.Pivot;
                list_constraint.Attributes.Pivot = new PointF(tempPivot_constraint.X - 186, tempPivot_constraint.Y - 11);
            }
            base.AddedToDocument(document);
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            // Item access with no default and not marked optional, so this input is required.
            pManager.AddIntegerParameter("Transformation constraint ID", "index", "The type of transformation constraint that is requested", GH_ParamAccess.item);
            Params.Input[0].WireDisplay = GH_ParamWireDisplay.faint;
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter("Transformation constraint", "Rule:Constraint", "Constraint related to the policy transformation", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            transfConstraint = ConstraintType.Undefined;

            // Both the read and the range check must pass: with N ConstraintType names, IDs 0 to
            // N-1 are accepted. Unlike the other integer inputs, this ID is not read again as
            // text.
            if (DA.TryGetItem(0, out int transfConstraintInt) && (transfConstraintInt >= 0 && transfConstraintInt <= Enum.GetNames(typeof(ConstraintType)).Length - 1))
                transfConstraint = TransformationHelper.RemapTransformationConstraint(transfConstraintInt);
            else
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "The transformation constraint is not valid.");
                return;
            }
            
            // The default object is output for Undefined, and also whenever the inputs that a
            // constraint needs have not been created yet.
            TransformationConstraint constructTransfCons = new TransformationConstraint();
            switch (transfConstraint)
            {
                case ConstraintType.Undefined:

                    break;
                case ConstraintType.BoundedBarLengths:

                    // try get the minimum and maximum lengths
                    if (Params.Input.Count == 3)
                    {
                        // Both inputs are optional, so an empty one still reaches this point, and
                        // the solve stops with an error instead of using a missing bound.
                        if (DA.TryGetItem(1, out double minLength) && DA.TryGetItem(2, out double maxLength))
                        {
                            constructTransfCons = new TransformationConstraint(ConstraintType.BoundedBarLengths, minLength, maxLength);
                        }
                        else
                        {
                            AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "The minimum and maximum lengths are not valid.");
                            return;
                        }
                    }
                    break;

                case ConstraintType.PredefinedBars:
                    
                    // try get predefined lists
                    if (Params.Input.Count == 5)
                    {
                        if (DA.TryGetItem(1, out double minLength) && DA.TryGetItem(2, out double maxLength) && DA.TryGetList(3, out List<double> predefinedLengths) && DA.TryGetList(4, out List<double> predefinedCapacities))
                        {
                            // Each list is sorted ascending on its own, so positions are not
                            // matched across the two lists. For example, lengths [3, 1] and
                            // capacities [5, 9] become [1, 3] and [5, 9].
                            constructTransfCons = new TransformationConstraint(minLength, maxLength, predefinedLengths.OrderBy(n => n).ToList(), predefinedCapacities.OrderBy(n => n).ToList());
                        }
                        else
                        {
                            AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "The provided inputs are not valid.");
                            return;
                        }
                    }
                    break;

                case ConstraintType.SymmetricSections:

                    throw new NotImplementedException();

                case ConstraintType.PredefinedSections:

                    throw new NotImplementedException();
                default:
                    break;
            }
            // assign constructed constraint to the output
            DA.SetData(0, constructTransfCons);
        }

        public override Guid ComponentGuid
        {
            get { return new Guid("DE072A7D-57ED-4046-96AB-DD087D3CA6F7"); }
        }

        /// <summary>
        /// Runs after every solve, so the extra inputs are fitted to the constraint just read.
        /// OnParametersChanged then tells Grasshopper that the layout may have changed.
        /// </summary>
        protected override void AfterSolveInstance()
        {
            VariableParameterMaintenance();
            Params.OnParametersChanged();
        }

        #region IGH_VariableParameterComponent implementation

        /// <summary>
        /// Both this method and CanRemoveParameter return false, so users cannot add or remove
        /// inputs by hand.
        /// </summary>
        public bool CanInsertParameter(GH_ParameterSide side, int index)
        {
            return false;
        }

        public bool CanRemoveParameter(GH_ParameterSide side, int index)
        {
            return false;
        }

        public IGH_Param CreateParameter(GH_ParameterSide side, int index)
        {
            throw new NotImplementedException();
        }

        public IGH_Param CreateMinLengthParameter(GH_ParameterSide side, int index)
        {
            Param_Number param = new Param_Number();

            param.Name = "minimum Length";
            param.NickName = "minLength";
            param.Description = "The minimum length for the introduced bars";
            param.Access = GH_ParamAccess.item;
            // Optional, so SolveInstance runs even when a bound is missing and reports its own
            // error.
            param.Optional = true;

            return param;
        }

        public IGH_Param CreateMaxLengthParameter(GH_ParameterSide side, int index)
        {
            Param_Number param = new Param_Number();

            param.Name = "maximum Length";
            param.NickName = "maxLength";
            param.Description = "The maximum length for the introduced bars";
            param.Access = GH_ParamAccess.item;
            param.Optional = true;

            return param;
        }

        public IGH_Param CreatePredefinedLengths(GH_ParameterSide side, int index)
        {
            Param_Number param = new Param_Number();

            param.Name = "predefined barLengths";
            param.NickName = "predefinedLengths";
            param.Description = "The list of predefined bar lengths";
            // List access, so SolveInstance reads the whole list with TryGetList before sorting
            // it.
            param.Access = GH_ParamAccess.list;
            param.Optional = true;

            return param;
        }
        public IGH_Param CreatePredefinedCapacities(GH_ParameterSide side, int index)
        {
            Param_Number param = new Param_Number();

            param.Name = "predefined barCapacities";
            param.NickName = "predefinedCapacities";
            param.Description = "The list of predefined bar capacities";
            param.Access = GH_ParamAccess.list;
            param.Optional = true;

            return param;
        }

        public bool DestroyParameter(GH_ParameterSide side, int index)
        {
            return true;
        }


        /// <summary>
        /// In fact this is a bad practice. The parameters should be created instead of being clear the inputs
        /// <para>But according to the options in this component the user could not input some parameters, if it is not available</para>
        /// <para>Otherwise it could make troubles at the integration, due to the enumeration for the right order of the input params</para>
        /// </summary>
        public void VariableParameterMaintenance()
        {
            // The min and max inputs at indexes 1 and 2 are kept, with their wires, when they are
            // already present.
            if (transfConstraint == ConstraintType.BoundedBarLengths)
            {
                if (Params.Input.Count == 3 && Params.Input[1].NickName == "minLength" && Params.Input[2].NickName == "maxLength")
                    return;

                // Otherwise every input above index 0 is removed from the top down, with its
                // sources cleared first. Coming from PredefinedBars, this also removes and
                // recreates the min and max inputs, so their wires are lost.
                for (int i = Params.Input.Count - 1; i > 0; i--)
                {
                    Params.Input[i].Sources.Clear();
                    Params.UnregisterInputParameter(Params.Input[i]);
                }

                Params.RegisterInputParam(CreateMinLengthParameter(GH_ParameterSide.Input, 1));
                Params.RegisterInputParam(CreateMaxLengthParameter(GH_ParameterSide.Input, 2));

            }
            else if (transfConstraint == ConstraintType.PredefinedBars)
            {
                if (Params.Input.Count == 5 && Params.Input[1].NickName == "minLength" && Params.Input[2].NickName == "maxLength" 
                    && Params.Input[3].NickName == "predefinedLengths" && Params.Input[4].NickName == "predefinedCapacities")
                    return;

                // Coming from BoundedBarLengths, the min and max inputs and their wires are kept,
                // and only the two lists are appended at indexes 3 and 4.
                if (Params.Input.Count == 3 && Params.Input[1].NickName == "minLength" && Params.Input[2].NickName == "maxLength")
                {
                    Params.RegisterInputParam(CreatePredefinedLengths(GH_ParameterSide.Input, 3));
                    Params.RegisterInputParam(CreatePredefinedCapacities(GH_ParameterSide.Input, 4));
                }
                else
                {
                    // Any other layout is rebuilt in full, so the inputs sit at the indexes
                    // SolveInstance reads: 1 for min, 2 for max, 3 for lengths and 4 for
                    // capacities.
                    for (int i = Params.Input.Count - 1; i > 0; i--)
                    {
                        Params.Input[i].Sources.Clear();
                        Params.UnregisterInputParameter(Params.Input[i]);
                    }
                    Params.RegisterInputParam(CreateMinLengthParameter(GH_ParameterSide.Input, 1));
                    Params.RegisterInputParam(CreateMaxLengthParameter(GH_ParameterSide.Input, 2));
                    Params.RegisterInputParam(CreatePredefinedLengths(GH_ParameterSide.Input, 3));
                    Params.RegisterInputParam(CreatePredefinedCapacities(GH_ParameterSide.Input, 4));
                }

            }
            else if (transfConstraint == ConstraintType.SymmetricSections)
            {
                throw new NotImplementedException();
            }
            else if (transfConstraint == ConstraintType.PredefinedSections)
            {
                throw new NotImplementedException();
            }
        }
        #endregion
    }
}
