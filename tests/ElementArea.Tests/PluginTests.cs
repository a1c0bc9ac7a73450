/*
 * Runs the area plugins end to end. Each test builds an Assembly from Slab parts, inserts it, runs
 * a plugin on its Identifier and reads back the user property the plugin wrote. The reference wall
 * is 6000 × 3000 with a 1000 × 1000 window and a notch from X 2000 to 2900 rising 2100 from the
 * bottom edge. That gives gross 18,000,000, openings 1,000,000 + 1,890,000, and shadow area the
 * difference.
 */
using System.Collections.Generic;
using Tekla.Structures;
using Tekla.Structures.Geometry3d;
using Tekla.Structures.Model;
using Tekla.Structures.Plugins;
using Xunit;

namespace ElementArea.Tests
{
    public class PluginTests
    {
        // A part from ZMIN to ZMAX; each loop is X,Y pairs, the first the outline (counter-clockwise), the others holes.
        private static Part Slab(double minZ, double maxZ, params double[][] loops)
        {
            Part part = new Part(minZ, maxZ);
            foreach (double[] loop in loops)
            {
                List<Point> points = new List<Point>();
                for (int i = 0; i < loop.Length; i += 2)
                    points.Add(new Point(loop[i], loop[i + 1]));
                part.Loops.Add(points);
            }
            return part;
        }

        /// <summary>
        /// Listed clockwise, as holes are: up from (4000,1000), across, then down.
        /// </summary>
        private static readonly double[] Window = { 4000, 1000, 4000, 2000, 5000, 2000, 5000, 1000 };

        // 6000 x 3000 x 200 with a 1000 x 1000 window and a 900 x 2100 door notch at its bottom edge.
        private static Assembly Wall()
        {
            Assembly castUnit = new Assembly();
            castUnit.SetMainPart(Slab(0, 200, new double[] { 0, 0, 2000, 0, 2000, 2100, 2900, 2100, 2900, 0, 6000, 0, 6000, 3000, 0, 3000 }, Window));
            return castUnit;
        }

        private static double Apply(PluginBase plugin, Assembly castUnit, string property)
        {
            // Insert must precede Run, because the plugin gets only the Identifier. The second
            // assertion fails if no such property was written.
            castUnit.Insert();
            Assert.True(plugin.Run(new List<PluginBase.InputDefinition> { new PluginBase.InputDefinition(castUnit.Identifier) }));
            double value = 0.0;
            Assert.True(castUnit.GetUserProperty(property, ref value));
            return value;
        }

        [Fact]
        public void GrossAreaIsTheBoundingRectangleOfTheWall()
        {
            Assert.Equal(18000000.0, Apply(new GROSS_AREA(), Wall(), ElementArea.GROSS_AREA_UDA_NAME));
        }

        [Fact]
        public void OpeningsAreaAddsWindowAndDoorNotch()
        {
            // The tolerance here is 20 mm², where the gross check is exact.
            Assert.Equal(1000000.0 + 1890000.0, Apply(new OPENINGS_AREA(), Wall(), ElementArea.OPENINGS_AREA_UDA_NAME), 20.0);
        }

        [Fact]
        public void ShadowAreaIsGrossAreaLessOpenings()
        {
            Assert.Equal(18000000.0 - 2890000.0, Apply(new SHADOW_AREA(), Wall(), ElementArea.SHADOW_AREA_UDA_NAME), 20.0);
        }

        [Fact]
        public void LargeSecondaryAndSubAssemblyWallsWidenTheAreasButSmallPartsDoNot()
        {
            Assembly castUnit = Wall();
            // A 3000 × 3000 wall beside the first with its own 1000 × 1000 hole, then a 100 × 100
            // part at X 9000 to 9100.
            castUnit.Add(Slab(0, 200, new double[] { 6000, 0, 9000, 0, 9000, 3000, 6000, 3000 }, new double[] { 7000, 1000, 7000, 2000, 8000, 2000, 8000, 1000 }));
            castUnit.Add(Slab(0, 100, new double[] { 9000, 0, 9100, 0, 9100, 100, 9000, 100 }));
            Assembly subAssembly = new Assembly();
            subAssembly.SetMainPart(Slab(0, 200, new double[] { 0, 3000, 9000, 3000, 9000, 4000, 0, 4000 }, new double[] { 1000, 3200, 1000, 3700, 1500, 3700, 1500, 3200 }));
            castUnit.Add(subAssembly);

            // Gross is 9000 × 4000, so the small part, which would stretch it to 9100, is left
            // out. Openings add the notch, both windows and the sub-assembly's 500 × 500 hole.
            Assert.Equal(9000.0 * 4000.0, Apply(new GROSS_AREA(), castUnit, ElementArea.GROSS_AREA_UDA_NAME));
            Assert.Equal(1890000.0 + 2 * 1000000.0 + 250000.0, Apply(new OPENINGS_AREA(), castUnit, ElementArea.OPENINGS_AREA_UDA_NAME), 20.0);
        }

        [Fact]
        public void OpeningsUnder2500SquareMillimetresAreNotCounted()
        {
            Assembly castUnit = new Assembly();
            // The second hole is 40 × 40 = 1600 mm², under 2500, so only the window counts.
            castUnit.SetMainPart(Slab(0, 200, new double[] { 0, 0, 6000, 0, 6000, 3000, 0, 3000 }, Window, new double[] { 1000, 1000, 1000, 1040, 1040, 1040, 1040, 1000 }));

            Assert.Equal(1000000.0, Apply(new OPENINGS_AREA(), castUnit, ElementArea.OPENINGS_AREA_UDA_NAME), 1.0);
        }

        [Theory]
        [InlineData(typeof(GROSS_AREA))]
        [InlineData(typeof(OPENINGS_AREA))]
        [InlineData(typeof(SHADOW_AREA))]
        public void RunOnAnIdentifierOfNoObjectReturnsFalse(System.Type pluginType)
        {
            PluginBase plugin = (PluginBase)System.Activator.CreateInstance(pluginType);

            // Nothing is inserted, so int.MaxValue names no object and Run must return false.
            Assert.False(plugin.Run(new List<PluginBase.InputDefinition> { new PluginBase.InputDefinition(new Identifier(int.MaxValue)) }));
        }
    }
}
