/*
 * Checks how FusionSetting turns CommonSettings' lod and unit into a mesh quality and a scale
 * factor. The assembly attribute below turns off parallel tests, because tests in every class
 * change the one shared CommonSettings.
 */
using ProductSettings;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CoreTests
{
    public class ProductSettingsTests
    {
        [Theory]
        [InlineData(1, 0)]
        [InlineData(6, 1)]
        [InlineData(9, 2)]
        [InlineData(11, 3)]
        [InlineData(15, 4)]
        [InlineData(0, 2)]
        public void MeshQualityGroupsLodInThrees(int lod, int quality)
        {
            int saved = CommonSettings.getSettings.lod;
            CommonSettings.getSettings.lod = lod;
            // Each step of three in lod raises the quality by one, from 1 giving 0 to 15 giving 4,
            // while lod 0 gives 2.
            try { Assert.Equal(quality, FusionSetting.getMeshQuality()); }
            finally { CommonSettings.getSettings.lod = saved; }
        }

        [Theory]
        [InlineData("Meters", 0.01)]
        [InlineData("Millimeters", 10)]
        [InlineData("mm", 1)]
        [InlineData("Furlongs", 1)]
        public void UnitGivesItsFactor(string unit, double factor)
        {
            string saved = CommonSettings.getSettings.Unit;
            CommonSettings.getSettings.Unit = unit;
            // An unknown unit such as Furlongs gives 1, the same as mm.
            try { Assert.Equal(factor, FusionSetting.getUnit()); }
            finally { CommonSettings.getSettings.Unit = saved; }
        }
    }
}
