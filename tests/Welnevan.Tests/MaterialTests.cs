/*
 * Loads a material resource file, edits materials and groups through the static Resources API,
 * saves, reloads, and checks that every edit survived the round trip. Because Resources is static,
 * each LoadResources call sets what Materials, MaterialGroups and DisplayedMaterialGroups return.
 * The assertions after the reload therefore check only what SaveResources wrote.
 */
using System.Drawing;
using System.IO;
using System.Linq;
using Welnevan.AppFwExt.MaterialManager;
using Xunit;

namespace Welnevan.Tests
{
    public class MaterialTests
    {
        /// <summary>
        /// The DEFAULT category sets every attribute, while Metal sets only SpecularPower. Wood
        /// names a category that does not exist, and the group refers to Ghost, which is no
        /// material, so the test expects Ghost to be left out of Walls.
        /// </summary>
        const string ResourceXml = @"<Resources>
  <MaterialCategories>
    <MaterialCategory ID='DEFAULT' RGB='255,255,255' SpecularColorRGB='0,0,0' EmissiveColorRGB='0,0,0' SpecularPower='1' Opacity='1'
      TextureEnabled='false' TexImage='none.png' TexScaleX='1' TexScaleY='1' TexRot='0' TexMirX='false' TexMirY='false'
      MixColor='false' DoubleFaced='false' LightingEnabled='true' du='0' dv='0' />
    <MaterialCategory ID='Metal' SpecularPower='40' />
  </MaterialCategories>
  <Materials>
    <Material Name='Steel' Category='Metal' RGB='128,128,128' />
    <Material Name='Wood' Category='Unknown' RGB='120,80,40' Opacity='0.5' />
  </Materials>
  <MaterialGroups>
    <MaterialGroup Name='Walls'>
      <MaterialRef Name='Wood' DisplayName='Oak' />
      <MaterialRef Name='Steel' />
      <MaterialRef Name='Ghost' />
    </MaterialGroup>
  </MaterialGroups>
</Resources>";

        [Fact]
        public void MaterialsLoadChangeSaveAndLoadBack()
        {
            using (var dir = new TempDir())
            {
                // Single quotes are swapped for double quotes before the file is written, so the
                // verbatim literal needs no doubled quotes.
                Resources.LoadResources(dir.File("materials.xml", ResourceXml.Replace('\'', '"')), dir.Path);

                var steel = Resources.Materials["Steel"];
                Assert.Equal(Color.FromArgb(128, 128, 128), steel.RGB);
                // Steel sets no SpecularPower of its own; the expected 40 comes from its Metal
                // category.
                Assert.Equal(40f, steel.SpecularPower);
                Assert.Equal(0.5f, Resources.Materials["Wood"].Opacity);
                Assert.Equal(new[] { "Wood", "Steel" }, Resources.MaterialGroups["Walls"].Select(m => m.Name));
                Assert.Equal("Oak", Resources.DisplayedMaterialGroups["Walls"]["Wood"].DisplayName);

                // Adding a name that already exists, or adding into an unknown category, is
                // expected to return false.
                Assert.True(Resources.AddNewMaterial("Iron", "Metal"));
                Assert.False(Resources.AddNewMaterial("Iron", "Metal"));
                Assert.False(Resources.AddNewMaterial("Glass", "Nothing"));
                Assert.True(Resources.UpdateMaterialTextureEnabled("Steel", true));
                Assert.True(Resources.CopyMaterial("Steel2", "Steel"));
                Assert.True(Resources.UpdateMaterialRGB("Iron", Color.FromArgb(10, 20, 30)));
                Assert.False(Resources.UpdateMaterialRGB("Missing", Color.Red));
                Assert.True(Resources.UpdateMaterialOpacity("Steel2", 0.25f));
                Assert.True(Resources.UpdateMaterialOpacity("Wood", 0.75f));
                // Reset goes back to the value loaded from file, so the 0.75 set just above
                // returns to 0.5.
                Resources.ResetMaterial("Wood");
                Assert.Equal(0.5f, Resources.Materials["Wood"].Opacity);
                Assert.True(Resources.AddMaterialToMaterialGroup("Walls", "Iron"));
                // Texture paths under the root are saved relative to it, others whole.
                var outside = Path.GetDirectoryName(dir.Path);
                // Example: for a root of /tmp/welnevan-x, outside is /tmp and nested is
                // /tmp/welnevan-x/tmp/wood.png. Both paths end in the same folder name, so each
                // comes back as its own full path only if relative paths are handled correctly.
                var nested = Path.Combine(dir.Path, Path.GetFileName(outside), "wood.png");
                Assert.True(Resources.UpdateMaterialTextureFullPath("Steel2", nested));
                Assert.True(Resources.UpdateMaterialTextureFullPath("Iron", outside));

                var saved = dir.File("saved.xml");
                Resources.SaveResources(saved);
                Resources.LoadResources(saved, dir.Path);

                // Loaded materials keep their file order, and added ones follow in the order they
                // were created, so Iron comes before the copy Steel2.
                Assert.Equal(new[] { "Steel", "Wood", "Iron", "Steel2" }, Resources.Materials.Select(m => m.Name));
                Assert.Equal(Color.FromArgb(10, 20, 30), Resources.Materials["Iron"].RGB);
                // Iron got no SpecularPower of its own, so the 40 again comes from Metal after the
                // reload.
                Assert.Equal(40f, Resources.Materials["Iron"].SpecularPower);
                Assert.Equal(0.25f, Resources.Materials["Steel2"].Opacity);
                Assert.Equal(Color.FromArgb(128, 128, 128), Resources.Materials["Steel2"].RGB);
                Assert.Equal(new[] { "Wood", "Steel", "Iron" }, Resources.MaterialGroups["Walls"].Select(m => m.Name));
                Assert.Equal("Oak", Resources.DisplayedMaterialGroups["Walls"]["Wood"].DisplayName);
                Assert.Equal(nested, Resources.Materials["Steel2"].TextureFullPath);
                Assert.Equal(outside, Resources.Materials["Iron"].TextureFullPath);

                // Adding a material that is already in the group is expected to succeed and
                // replace its display name, so Oak becomes Walnut.
                Assert.True(Resources.AddMaterialToMaterialGroup("Walls", "Wood", "Walnut"));
                Assert.Equal("Walnut", Resources.DisplayedMaterialGroups["Walls"]["Wood"].DisplayName);
                // Copying a material onto itself is expected to succeed and leave its values as
                // they were.
                Assert.True(Resources.CopyMaterial("Wood", "Wood"));
                Assert.Equal(0.5f, Resources.Materials["Wood"].Opacity);
            }
        }
    }
}
