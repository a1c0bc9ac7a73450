/*
 * Tekla Structures plugin that selects the assembly given by its first input identifier, asks
 * ElementArea for the area of its openings and writes that number to the assembly's user property
 * named by ElementArea.OPENINGS_AREA_UDA_NAME.
 */
using System.Collections.Generic;
using Tekla.Structures.Model;
using Tekla.Structures.Plugins;
using TSM = Tekla.Structures.Model;

namespace ElementArea
{
    [Plugin("CUSTOM.OPENINGS_AREA")]
    [InputObjectDependency(PluginBase.InputObjectDependency.INDEPENDENT)]
    public class OPENINGS_AREA : PluginBase
    {
        private Model _tsModel = new Model();

        public OPENINGS_AREA()
        {
            _tsModel = new Model();
        }
        public override List<PluginBase.InputDefinition> DefineInput()
        {
            return null;
        }
        /// <summary>
        /// The result is whatever SetUserProperty reports. Any exception, from an empty input list
        /// or from a selected object that is not an Assembly, is caught, and false is returned.
        /// </summary>
        public override bool Run(List<PluginBase.InputDefinition> input)
        {
            bool retVal = false;
            try
            {
                Tekla.Structures.Identifier identifier = input[0].GetInput() as Tekla.Structures.Identifier;
                Tekla.Structures.Model.Assembly asmbly = _tsModel.SelectModelObject(identifier) as Tekla.Structures.Model.Assembly;
                ElementArea ea = new ElementArea(asmbly);

                double areaValue = ea.OpeningsArea();
                retVal = asmbly.SetUserProperty(ElementArea.OPENINGS_AREA_UDA_NAME, areaValue);
            }
            catch
            {

            }

            return retVal;
        }
    }
}
