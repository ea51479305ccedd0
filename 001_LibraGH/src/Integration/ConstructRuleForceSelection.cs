/*
 * Builds a list of ForceSelection objects for Grasshopper from rule IDs, a force set type, a
 * topological configuration and flip flags. When the component is first placed, it wires a value
 * list or toggle into each of inputs 0 to 3 that has no source. SolveInstance checks each input
 * against the size of its enum and broadcasts the flip flags over the rules. It then builds one
 * selection per rule and leaves the last rule it processed in the forceSrule field.
 * AfterSolveInstance reads that field to add, swap or remove a fifth input, which holds a point or
 * a seed, so the input layout follows the previous solve.
 */
using Grasshopper.Kernel;
using Grasshopper.Kernel.Parameters;
using Grasshopper.Kernel.Special;
using LibraLib;
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace LibraGH.Integration
{
    /// <summary>
    /// Grasshopper component that turns rule IDs, a force set type, a topological configuration and
    /// optional flip flags into a list of ForceSelection objects. Inputs 0 to 3 are fixed, and a
    /// fifth input appears only for the ProximityToUserSelectedPoint (point) or Random (seed) rules.
    /// </summary>
    public class ConstructRuleForceSelection : BaseComponent, IGH_VariableParameterComponent
    {
        /// <summary>
        /// Reset to Undefined at each solve and left holding the last rule of the input list.
        /// VariableParameterMaintenance reads it, so the fifth input follows only the last rule:
        /// for the rules Random then ProximityToUserSelectedPoint, the Point input is shown, not
        /// the Seed input.
        /// </summary>
        private ForceSelectionRule forceSrule = ForceSelectionRule.Undefined;
        /// <summary>
        /// The initial value never reaches the output: SolveInstance either overwrites this field
        /// or returns before building any selection. The same holds for type.
        /// </summary>
        private TopologicalConfiguration config = TopologicalConfiguration.Peripheral;
        private ForceSetType type = ForceSetType.Undefined;


        public ConstructRuleForceSelection() : base("Construct Force Selection Rule", "ForceSRule",
            "Construct a force selection rule", ComponentCategory.Transform, GH_Exposure.secondary, Properties.Resources.icon_force_selection_rule)
        {
        }

        /// <summary>
        /// Only inputs with no source get a new object, so inputs that are already connected keep
        /// their wires. base.AddedToDocument runs after all four checks.
        /// </summary>
        public override void AddedToDocument(GH_Document document)
        {
            // adds the list of the force selection rules
            if (Params.Input[0].SourceCount == 0)
            {
                // The component is laid out first so that the input pivots read below are current
                // when the new list is placed relative to them.
                Attributes.ExpireLayout();
                Attributes.PerformLayout();

                GH_ValueList list_fSrule = new GH_ValueList();
                list_fSrule.ListItems.Clear();

                // Item values are consecutive counters. The five names skipped sit after the
                // offered ones in the enum, so each counter equals the enum value of its rule.
                int count = 0;
                foreach (var name in Enum.GetNames(typeof(ForceSelectionRule)))
                {
                    // skip force selection rules that are not offered in the list
                    if (name != nameof(ForceSelectionRule.Undefined) && name != nameof(ForceSelectionRule.ManuallyExplicit)
                        && name != nameof(ForceSelectionRule.ClosestToBoundary) && name != nameof(ForceSelectionRule.FurthestToBoundary)
                        && name != nameof(ForceSelectionRule.ProximityToUserSelectedPoint))
                    {
                        list_fSrule.ListItems.Add(new GH_ValueListItem(name, count.ToString()));
                        count++;
                    }
                }
                list_fSrule.CreateAttributes();
                list_fSrule.NickName = "Force(s) Selection Rule";
                document.AddObject(list_fSrule, false);

                // The list's items are the integers that SolveInstance range-checks and passes to
                // RemapForceSelectionRule.
                Params.Input[0].AddSource(list_fSrule);

                PointF tempPivot_fSrule = Params.Input[0].Attributes.Pivot;
                // The new list is placed to the left of input 0 and a little above its pivot.
                list_fSrule.Attributes.Pivot = new PointF(tempPivot_fSrule.X - 238, tempPivot_fSrule.Y - 11);
            }

            // adds the list of force set type (monomial, binomial)
            if (Params.Input[1].SourceCount == 0)
            {
                Attributes.ExpireLayout();
                Attributes.PerformLayout();

                GH_ValueList list_fSetType = new GH_ValueList();
                list_fSetType.ListItems.Clear();

                // Values 0 and 1 are read by SolveInstance as integers, checked against the
                // ForceSetType names and passed to RemapForceSetType.
                list_fSetType.ListItems.Add(new GH_ValueListItem("Monomial", "0"));
                list_fSetType.ListItems.Add(new GH_ValueListItem("Binomial", "1"));

                list_fSetType.CreateAttributes();
                list_fSetType.NickName = "Type of Force Set";
                document.AddObject(list_fSetType, false);

                Params.Input[1].AddSource(list_fSetType);

                PointF tempPivot_fSetType = Params.Input[1].Attributes.Pivot;
                list_fSetType.Attributes.Pivot = new PointF(tempPivot_fSetType.X - 142, tempPivot_fSetType.Y - 11);
            }


            // adds the list of topological places (inbetween, peripheral)
            if (Params.Input[2].SourceCount == 0)
            {
                Attributes.ExpireLayout();
                Attributes.PerformLayout();

                GH_ValueList list_topConfig = new GH_ValueList();
                list_topConfig.ListItems.Clear();

                list_topConfig.ListItems.Add(new GH_ValueListItem("Inbetween", "0"));
                list_topConfig.ListItems.Add(new GH_ValueListItem("Peripheral", "1"));

                list_topConfig.CreateAttributes();
                list_topConfig.NickName = "Topological Configuration";
                document.AddObject(list_topConfig, false);

                Params.Input[2].AddSource(list_topConfig);

                PointF tempPivot_topConfig = Params.Input[2].Attributes.Pivot;
                list_topConfig.Attributes.Pivot = new PointF(tempPivot_topConfig.X - 144, tempPivot_topConfig.Y - 11);
            }

            // add flip forces
            if (Params.Input[3].SourceCount == 0)
            {
                Attributes.ExpireLayout();
                Attributes.PerformLayout();

                // The toggle is left unconnected on its input side. As one flag on the Flip input,
                // SolveInstance repeats its value for every rule.
                GH_BooleanToggle flipBool = new GH_BooleanToggle();

                document.AddObject(flipBool, false);
                Params.Input[3].AddSource(flipBool);

                PointF tempPivot_flip = Params.Input[3].Attributes.Pivot;
                flipBool.Attributes.Pivot = new PointF(tempPivot_flip.X - 161, tempPivot_flip.Y - 11);
            }
            base.AddedToDocument(document);
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            // List access, so several rule IDs give several selections in one output.
            pManager.AddIntegerParameter("Force selection rule ID", "index", "The force selection rule ID", GH_ParamAccess.list);
            // Default 0 is used when nothing is connected, so this input always has a value to
            // check.
            pManager.AddIntegerParameter("Type of force set", "Type", "The type force set [0: monomial, 1: binomial, 2: trinomial]", GH_ParamAccess.item, 0);
            pManager.AddIntegerParameter("Topological Configuration", "TopoConfig", "The topological configuration [0: inbetween, 1: peripheral, 2: central]", GH_ParamAccess.item, 0);
            pManager.AddBooleanParameter("Flip forces order", "Flip", "Swaps the involved forces of Binomials", GH_ParamAccess.list, false);

            Params.Input[0].WireDisplay = GH_ParamWireDisplay.faint;
            Params.Input[1].WireDisplay = GH_ParamWireDisplay.faint;
            Params.Input[2].WireDisplay = GH_ParamWireDisplay.faint;
            Params.Input[3].WireDisplay = GH_ParamWireDisplay.faint;
            // Only Flip is optional. With no flip data no rule is flipped.
            Params.Input[3].Optional = true;
        }
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter("Force selection rule", "Rule:ForceS", "The force selection rule as object", GH_ParamAccess.item);
        }

        /// <summary>
        /// Any error adds a message and returns before the output is set, and forceSrule then stays
        /// Undefined.
        /// </summary>
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // Resetting here means an early error return leaves Undefined, and
            // VariableParameterMaintenance then keeps the current inputs.
            forceSrule = ForceSelectionRule.Undefined;

            // forceSRule
            List<ForceSelectionRule> fSRules = new List<ForceSelectionRule>();
            if (DA.TryGetList(0, out List<int> forceSRuleInt))
            {
                foreach (var item in forceSRuleInt)
                {
                    // Accepts 0 up to the number of ForceSelectionRule names minus one; with N
                    // names, N-1 is the largest ID. A single bad ID rejects the whole list.
                    if(item >= 0 && item <= Enum.GetNames(typeof(ForceSelectionRule)).Length - 1)
                        fSRules.Add(TransformationHelper.RemapForceSelectionRule(item));
                    else
                    {
                        AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "The force selection rule is not valid.");
                        return;
                    }
                }
            }

            // type of force set
            int typeInt = 0;
            // Integer data is tried first. If that read fails, the same item is read again as
            // text.
            if (DA.TryGetItem(1, out int typeOut))
            {
                if (typeOut >= 0 && typeOut <= Enum.GetNames(typeof(ForceSetType)).Length - 1)
                    type = TransformationHelper.RemapForceSetType(typeOut);
                else
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "The type of force set input is not valid.");
                    return;
                }
            }
            else if (DA.TryGetItem(1, out string typeText))
            {
                // int.TryParse sets typeInt to 0 when the text is not a number, so such text is
                // treated as 0 and passes the range check.
                int.TryParse(typeText, out typeInt);
                if (typeInt >= 0 && typeInt <= Enum.GetNames(typeof(ForceSetType)).Length - 1)
                    type = TransformationHelper.RemapForceSetType(typeInt);
                else
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "The type of force set input is not valid.");
                    return;
                }
            }
            else
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "The type of force set input is not valid.");
                return;
            }

            // topological configuration
            int configInt = 0;
            // Same integer-then-text pattern as the force set type, checked against the
            // TopologicalConfiguration names.
            if (DA.TryGetItem(2, out int configOut))
            {
                if (configOut >= 0 && configOut <= Enum.GetNames(typeof(TopologicalConfiguration)).Length - 1)
                    config = TransformationHelper.RemapTopologicalConfiguration(configOut);
                else
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "The topological configuration input is not valid.");
                    return;
                }

            }
            else if (DA.TryGetItem(2, out string configText))
            {
                int.TryParse(configText, out configInt);
                if (configInt >= 0 && configInt <= Enum.GetNames(typeof(TopologicalConfiguration)).Length - 1)
                    config = TransformationHelper.RemapTopologicalConfiguration(configInt);
                else
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "The topological configuration input is not valid.");
                    return;
                }
            }
            else
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "The configuration input is not valid.");
                return;
            }

            //flip boolean
            List<bool> flip = new List<bool>();
            // Flip is optional, so a failed read leaves the empty list, and the broadcasting below
            // fills it with false.
            if (DA.TryGetList(3, out List<bool> flipIn))
                flip = flipIn;

            // Lists are matched by broadcasting a single value over the longer list: 1 flip with 3
            // rules gives 3 copies of that flip, and no flip gives false for each rule. Unequal
            // lengths longer than one are rejected.
            if(flip.Count != fSRules.Count)
            {
                // repeat a single value to match the length of the other list
                if (flip.Count == 0)
                    flip = Enumerable.Repeat(false, fSRules.Count).ToList();
                else if (flip.Count == 1 && fSRules.Count > 1)
                    flip = Enumerable.Repeat(flip[0], fSRules.Count).ToList();
                else if (flip.Count > 1 && fSRules.Count == 1)
                    fSRules = Enumerable.Repeat(fSRules[0], flip.Count).ToList();
                else if (flip.Count > 1 && fSRules.Count > 1 && flip.Count != fSRules.Count)
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Error, $"The number of 'Flip' and 'index' values must be identical.");
                    return;
                }
            }


            // Whenever this loop runs, the broadcasting above has made flip and fSRules the same
            // length, so flip[i] is in range. With no rules the loop is skipped and an empty list
            // is output.
            List<ForceSelection> constructList = new List<ForceSelection>();
            for (int i = 0; i < fSRules.Count; i++)
            {
                // Assigned to the field rather than a local, so after the loop it holds the last
                // rule for VariableParameterMaintenance.
                forceSrule = fSRules[i];

                if (forceSrule == ForceSelectionRule.ProximityToUserSelectedPoint)
                {
                    // The point is used only once the fifth input exists. The first solve after
                    // choosing the point rule produces no item for that rule, and the maintenance step
                    // then adds the input and triggers another solve.
                    if (Params.Input.Count == 5)
                    {
                        // A default Point3d is the origin (0, 0, 0), which is used when no point
                        // is supplied.
                        Point3d explicitPoint = new Point3d();
                        if (DA.TryGetItem(4, out Point3d pt))
                            explicitPoint = pt;

                        // Unlike the other two constructor calls, this one is given no rule
                        // argument.
                        constructList.Add(new ForceSelection(type, config, explicitPoint, flip[i]));
                    }
                }
                else if(fSRules[i] == ForceSelectionRule.Random)
                {
                    // Seed 0 is used when no integer is read from input 4.
                    int seed = 0;
                    if (DA.TryGetItem(4, out int seedIn))
                        seed = seedIn;

                    constructList.Add(new ForceSelection(fSRules[i], type, config, seed, flip[i]));
                }
                else
                    constructList.Add(new ForceSelection(fSRules[i], type, config, flip[i]));
            }

            //Assign the ForceSelection to the output
            DA.SetDataList(0, constructList);
        }

        /// <summary>
        /// Grasshopper uses this fixed identifier to recognise the component type in saved
        /// documents, so changing it breaks files that already contain the component.
        /// </summary>
        public override Guid ComponentGuid
        {
            get { return new Guid("11F0995D-56AB-4263-8E1D-C31A88386A95"); }
        }

        /// <summary>
        /// Runs after every solve, so the fifth input is fitted to the rule just processed.
        /// OnParametersChanged then tells Grasshopper that the input layout may have changed.
        /// </summary>
        protected override void AfterSolveInstance()
        {
            VariableParameterMaintenance();
            Params.OnParametersChanged();
        }

        #region IGH_VariableParameterComponent implementation

        /// <summary>
        /// Both this method and CanRemoveParameter return false for every side and index, so users
        /// cannot add or remove inputs by hand. Only VariableParameterMaintenance changes them.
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

        /// <summary>
        /// Builds the optional fifth input that holds the point for the ProximityToUserSelectedPoint rule.
        /// </summary>
        public IGH_Param CreatePtParameter(GH_ParameterSide side, int index)
        {
            Param_Point param = new Param_Point();

            param.Name = "New Point";
            param.NickName = "Point";
            param.Description = "The user-selected location of the new introduced node as cartesian-coordinates";
            param.Access = GH_ParamAccess.item;
            // Optional, so SolveInstance still runs when the point input is empty and falls back
            // to the origin.
            param.Optional = true;

            return param;
        }

        /// <summary>
        /// Builds the optional fifth input that holds the seed for the Random rule.
        /// </summary>
        public IGH_Param CreateRandomSeed(GH_ParameterSide side, int index)
        {
            Param_Integer param = new Param_Integer();

            param.Name = "Seed Number";
            param.NickName = "Seed";
            param.Description = "The random policy's seed number (as integer)";
            param.Access = GH_ParamAccess.item;
            // Optional, so an empty seed input lets SolveInstance run with seed 0.
            param.Optional = true;

            return param;
        }

        public bool DestroyParameter(GH_ParameterSide side, int index)
        {
            return true;
        }

        /// <summary>
        /// Makes the inputs above index 3 match forceSrule: a Point input for the proximity rule, a
        /// Seed input for Random, and none for the other rules.
        /// </summary>
        public void VariableParameterMaintenance()
        {
            if (forceSrule == ForceSelectionRule.ProximityToUserSelectedPoint)
            {
                // The nickname identifies the current fifth input; a match keeps it along with its
                // wires.
                if (Params.Input.Count == 5 && Params.Input[4].NickName == "Point")
                    return;

                // Extra inputs are removed from the highest index down, so the indexes of those
                // not yet removed stay valid. Their sources are cleared first so that no wire is
                // left pointing at a removed input.
                for (int i = Params.Input.Count - 1; i > 3; i--)
                {
                    Params.Input[i].Sources.Clear();
                    Params.UnregisterInputParameter(Params.Input[i]);
                }

                Params.RegisterInputParam(CreatePtParameter(GH_ParameterSide.Input, 4));

            }
            else if (forceSrule == ForceSelectionRule.Random)
            {
                if (Params.Input.Count == 5 && Params.Input[4].NickName == "Seed")
                    return;

                for (int i = Params.Input.Count - 1; i > 3; i--)
                {
                    Params.Input[i].Sources.Clear();
                    Params.UnregisterInputParameter(Params.Input[i]);
                }

                Params.RegisterInputParam(CreateRandomSeed(GH_ParameterSide.Input, 4));
            }
            else
            {
                // Undefined means the last solve stopped early or had no rules, so the current
                // inputs, including any fifth one, are kept.
                if (forceSrule == ForceSelectionRule.Undefined)
                    return;

                // Only the four fixed inputs exist, so there is nothing to remove.
                if (Params.Input.Count == 4)
                    return;

                for (int i = Params.Input.Count - 1; i > 3; i--)
                {
                    Params.Input[i].Sources.Clear();
                    Params.UnregisterInputParameter(Params.Input[i]);
                }

            }
        }

        #endregion
    }
}
