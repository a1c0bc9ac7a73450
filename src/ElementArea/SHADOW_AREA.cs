/*
 * Tekla Structures plugin that selects the assembly given by its first input identifier, asks
 * ElementArea for its shadow area and writes that number to the assembly's user property named by
 * ElementArea.SHADOW_AREA_UDA_NAME.
 */
using System.Collections.Generic;
using Tekla.Structures.Model;
using Tekla.Structures.Plugins;
using TSM = Tekla.Structures.Model;

namespace ElementArea
{
    [Plugin("CUSTOM.SHADOW_AREA")]
    [InputObjectDependency(PluginBase.InputObjectDependency.INDEPENDENT)]
    public class SHADOW_AREA : PluginBase
    {
        private Model _tsModel = new Model();
        public SHADOW_AREA()
        {
            _tsModel = new Model();
        }
        public override List<PluginBase.InputDefinition> DefineInput()
        {
            return null;
        }
        /// <summary>
        /// Yields SetUserProperty's success flag. Every exception raised while reading the input,
        /// selecting the assembly or computing the area ends here as false.
        /// </summary>
        public override bool Run(List<PluginBase.InputDefinition> input)
        {
            bool retVal = false;
            try
            {
                Tekla.Structures.Identifier identifier = input[0].GetInput() as Tekla.Structures.Identifier;
                Tekla.Structures.Model.Assembly asmbly = _tsModel.SelectModelObject(identifier) as Tekla.Structures.Model.Assembly;
                ElementArea ea = new ElementArea(asmbly);

                double areaValue = ea.ShadowArea();
                retVal = asmbly.SetUserProperty(ElementArea.SHADOW_AREA_UDA_NAME, areaValue);
            }
            catch
            {

            }
            return retVal;
        }
    }
}
