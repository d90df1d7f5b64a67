using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using System.Windows.Forms;
using System.Globalization;
using System.Xml;
using System.IO;

namespace Welnevan.AppFwExt.MaterialManager
{
    /// <summary>
    /// Responisble for reading and providing access to the material resources, 
    /// for providing editing capabilities for the existing materials and for 
    /// saving the modified material resource file. This class is the 
    /// MaterialResource, MaterialResourceGroups and MaterialResourceCategories
    /// holder class and the xml serialization and deserialization class
    /// for every MaterialResource related classes.
    /// </summary>
    public class Resources
    {
        #region private variable

        /// <summary>
        /// Determines does the resources loaded or not.
        /// </summary>
        private static bool mResourcesLoaded = false;

        /// <summary>
        /// Material resource root dir.
        /// </summary>
        private static string mRoot;

        /// <summary>
        /// Default Material Category. In the xml file it 
        /// has been defined in DEFAULT material category.
        /// The default values for all material category
        /// definition is this values.
        /// </summary>
        private static MaterialResource mDefaultCategory;

        /// <summary>
        /// Material Resource Group.
        /// </summary>
        private static ResourceGroup<MaterialResource> mMaterials;

        /// <summary>
        /// Material Category Resource Group.
        /// </summary>
        private static ResourceGroup<MaterialResource> mMaterialCategories;

        /// <summary>
        /// Material Group Resource Group.
        /// Dictionary key:   MaterialGroup name 
        /// Dictionary value: list of material name which are in the group defined in key.
        /// </summary>
        private static Dictionary<string, List<string>> mMaterialGroups;

        /// <summary>
        /// Display Name resource group.
        /// Dictionary key:   MaterialGroup name defined 
        /// 
        /// 
        ///  in the dictionary below
        ///  
        ///  
        ///  (in the mMaterialGroups).
        /// Dictionary value: Material key: material name
        ///                   Dictionary value: List of displayed name in the UI
        /// </summary>
        private static Dictionary<string, Dictionary<string, string>> mMaterialRefDisplayNames;

        #endregion private variable

        /// <summary>
        /// Resource Group of material resources.
        /// </summary>
        public static ResourceGroup<MaterialResource> Materials
        {
            get
            {
                // Loading must come first; before that mMaterials is null.
                if (!mResourcesLoaded)
                {
                    throw new System.ApplicationException("No resources loaded.");
                }

                if (mMaterials == null)
                {
                    throw new System.ApplicationException("No materials defined in the resources.");
                }

                return mMaterials;
            }
        }

        /// <summary>
        /// Material Group resources.
        /// </summary>
        public static Dictionary<string, ResourceGroup<MaterialResource>> MaterialGroups
        {
            get
            {
                if (!mResourcesLoaded)
                {
                    throw new System.ApplicationException("No resources loaded.");
                }

                if (mMaterialGroups == null)
                {
                    throw new System.ApplicationException("No material groups defined in the resources.");
                }

                // Create MaterialResourceGroup colection
                Dictionary<string, ResourceGroup<MaterialResource>> lResult = new Dictionary<string, ResourceGroup<MaterialResource>>();

                // Iterate over materialGroups
                foreach (string lGroup in mMaterialGroups.Keys)
                {
                    // Create resourceGroup to collect current Materials
                    ResourceGroup<MaterialResource> lCurrentResourceGroup = new ResourceGroup<MaterialResource>();

                    // Iterate over materials and copy into the resultgroup
                    foreach (string lMat in mMaterialGroups[lGroup])
                    {
                        lCurrentResourceGroup.Add(mMaterials[lMat]);
                    }

                    // Add to result
                    lResult.Add(lGroup, lCurrentResourceGroup);
                }

                return lResult;
            }
        }

        /// <summary>
        /// Displayed Material Group resources.
        /// </summary>
        public static Dictionary<string, ResourceGroup<DisplayedMaterialResource>> DisplayedMaterialGroups
        {
            get
            {
                if (!mResourcesLoaded)
                {
                    throw new System.ApplicationException("No resources loaded.");
                }

                if (mMaterialGroups == null)
                {
                    throw new System.ApplicationException("No material groups defined in the resources.");
                }

                // Create DisplayedMaterialResourceGroup colection
                Dictionary<string, ResourceGroup<DisplayedMaterialResource>> lResult 
                    = new Dictionary<string, ResourceGroup<DisplayedMaterialResource>>();

                string lCurrentDisplayName;
                // Iterate over materialGroups
                foreach (string lGroup in mMaterialGroups.Keys)
                {
                    // Create resourceGroup to collect current Materials
                    ResourceGroup<DisplayedMaterialResource> lCurrentResourceGroup
                        = new ResourceGroup<DisplayedMaterialResource>();

                    // Iterate over materials and copy into the resultgroup
                    foreach (string lMat in mMaterialGroups[lGroup])
                    { 
                        // Stays empty when the group has no entry in mMaterialRefDisplayNames;
                        // groups added through AddMaterialGroup and loading always have one, so
                        // the label then falls back to the material name.
                        lCurrentDisplayName = string.Empty;

                        // See if there is any helper display name was given
                        // in the xml. If true get it from the mMaterialRefDisplayNames
                        // dictionary
                        if (mMaterialRefDisplayNames.ContainsKey(lGroup))
                        {
                            // Lookup is by the material's Name, which is the key stored for the
                            // display name.
                            if (mMaterialRefDisplayNames[lGroup].ContainsKey(mMaterials[lMat].Name))
                            { 
                                lCurrentDisplayName = mMaterialRefDisplayNames[lGroup][mMaterials[lMat].Name];
                            }
                            else
                            {
                                // if there is no helper display name, use the resource name
                                lCurrentDisplayName = mMaterials[lMat].Name;
                            }
                        }

                        lCurrentResourceGroup.Add(new DisplayedMaterialResource(mMaterials[lMat], lCurrentDisplayName));
                    }

                    // Add to result
                    lResult.Add(lGroup, lCurrentResourceGroup);
                }

                return lResult;
            }
        }

        /// <summary>
        /// Default constructor,
        /// because the class can't be instantiated.
        /// </summary>
        private Resources()
        {
        }

        #region parsing helper functions

        /// <summary>
        /// Converts color text to color.
        /// </summary>
        /// <param name="pColorText">Text as "23,45,98"</param>
        /// <returns>Color object from text</returns>
        private static Color ParseColor(string pColorText)
        {
            // Expects exactly "R,G,B", e.g. "23,45,98" gives R=23, G=45, B=98; fewer than three
            // parts throws IndexOutOfRangeException rather than reaching the fallback.
            string[] lColor = pColorText.Split(new char[] { ',' });
            int lRed, lGreen, lBlue;

            if (int.TryParse(lColor[0], out lRed) && int.TryParse(lColor[1], out lGreen) && int.TryParse(lColor[2], out lBlue))
            {
                // FromArgb throws ArgumentException for any part outside 0 to 255, so "300,0,0" is
                // not caught by the TryParse check.
                return Color.FromArgb(lRed, lGreen, lBlue);
            }
            else
            {
                // It shall not be
                return Color.White;
            }
        }

        /// <summary>
        /// Converts color object to color text.
        /// </summary>
        /// <param name="pColor">color object</param>
        /// <returns>Color as text "23,45,98"</returns>
        private static string ColorToString(Color pColor)
        {
            // Alpha is dropped, so writing then reading a colour always gives an opaque colour.
            return pColor.R.ToString() + "," + pColor.G.ToString() + "," + pColor.B.ToString();
        }

        #endregion parsing helper functions

        /// <summary>
        /// Sets all attribute of material to manage differences and diferent defaults settings.
        /// </summary>
        /// <param name="pMaterialResource">MaterialResource object</param>
        /// <param name="pNode">Xml node, which contains MaterialResource</param>
        /// <exception cref="System.FormatException">Throws when any error occure during reading MaterialResources.</exception>
        private static void SetDefaultMaterialResourcesIfNeed(MaterialResource pMaterialResource, XmlNode pNode, string pRoot)
        {
            try
            {
                // Setting Current RGB if there is difference between original DEFAUIT.
                if (XmlHelper.HasAttribute(pNode, "RGB"))
                {
                    pMaterialResource.SetDefaultDiffuseColor(Resources.ParseColor(XmlHelper.GetAttribute(pNode, "RGB")));
                }

                // Setting Current SpecularColorRGB if there is difference between original DEFAUIT.
                if (XmlHelper.HasAttribute(pNode, "SpecularColorRGB"))
                {
                    pMaterialResource.SetDefaultSpecularColor(Resources.ParseColor(XmlHelper.GetAttribute(pNode, "SpecularColorRGB")));
                }

                // Setting Current EmissiveColorRGB if there is difference between original DEFAUIT.
                if (XmlHelper.HasAttribute(pNode, "EmissiveColorRGB"))
                {
                    pMaterialResource.SetDefaultEmissiveColor(Resources.ParseColor(XmlHelper.GetAttribute(pNode, "EmissiveColorRGB")));
                }

                // Setting Current SpecularPower if there is difference between original DEFAUIT.
                if (XmlHelper.HasAttribute(pNode, "SpecularPower"))
                {
                    pMaterialResource.SetDefaultSpecularPower(XmlHelper.GetFloatAttribute(pNode, "SpecularPower"));
                }

                // Setting Current Opacity if there is difference between original DEFAUIT.
                if (XmlHelper.HasAttribute(pNode, "Opacity"))
                {
                    pMaterialResource.SetDefaultOpacity(XmlHelper.GetFloatAttribute(pNode, "Opacity"));
                }

                // Setting Current TextureEnabled if there is difference between original DEFAUIT.
                if (XmlHelper.HasAttribute(pNode, "TextureEnabled"))
                {
                    pMaterialResource.SetDefaultTextureEnabled(XmlHelper.GetBoolAttribute(pNode, "TextureEnabled"));
                }

                // Setting Current TextureImageFullPath if there is difference between original DEFAUIT.
                if (XmlHelper.HasAttribute(pNode, "TexImage"))
                {
                    // A relative TexImage becomes a path under the root; for example root "C:\App"
                    // and "tex\wood.png" give "C:\App\tex\wood.png".
                    pMaterialResource.SetDefaultTextureFullPath(Path.Combine(pRoot, XmlHelper.GetAttribute(pNode, "TexImage")));
                }

                // Setting Current pMaterialResource.TextureScaleX if there is difference between original DEFAUIT.
                if (XmlHelper.HasAttribute(pNode, "TexScaleX"))
                {
                    pMaterialResource.SetDefaultTextureScaleX(XmlHelper.GetFloatAttribute(pNode, "TexScaleX"));
                }

                // Setting Current pMaterialResource.TextureScaleY if there is difference between original DEFAUIT.
                if (XmlHelper.HasAttribute(pNode, "TexScaleY"))
                {
                    pMaterialResource.SetDefaultTextureScaleY(XmlHelper.GetFloatAttribute(pNode, "TexScaleY"));
                }

                // Setting Current pMaterialResource.TextureRotation if there is difference between original DEFAUIT.
                if (XmlHelper.HasAttribute(pNode, "TexRot"))
                {
                    pMaterialResource.SetDefaultTextureRotation(XmlHelper.GetFloatAttribute(pNode, "TexRot"));
                }

                // Setting Current pMaterialResource.TextureMirrorX if there is difference between original DEFAUIT.
                if (XmlHelper.HasAttribute(pNode, "TexMirX"))
                {
                    pMaterialResource.SetDefaultTextureMirrorX(XmlHelper.GetBoolAttribute(pNode, "TexMirX"));
                }

                // Setting Current pMaterialResource.TextureMirrorY if there is difference between original DEFAUIT.
                if (XmlHelper.HasAttribute(pNode, "TexMirY"))
                {
                    pMaterialResource.SetDefaultTextureMirrorY(XmlHelper.GetBoolAttribute(pNode, "TexMirY"));
                }

                // Setting Current pMaterialResource.MixColor if there is difference between original DEFAUIT.
                if (XmlHelper.HasAttribute(pNode, "MixColor"))
                {
                    pMaterialResource.SetDefaultMixColor(XmlHelper.GetBoolAttribute(pNode, "MixColor"));
                }

                // Setting Current pMaterialResource.DoubleFaced if there is difference between original DEFAUIT.
                if (XmlHelper.HasAttribute(pNode, "DoubleFaced"))
                {
                    pMaterialResource.SetDefaultDoubleFaced(XmlHelper.GetBoolAttribute(pNode, "DoubleFaced"));
                }

                // Setting Current pMaterialResource.LightingEnabled if there is difference between original DEFAUIT.
                if (XmlHelper.HasAttribute(pNode, "LightingEnabled"))
                {
                    pMaterialResource.SetDefaultLightingEnabled(XmlHelper.GetBoolAttribute(pNode, "LightingEnabled"));
                }

                // Setting Current pMaterialResource.du if there is difference between original DEFAUIT.
                if (XmlHelper.HasAttribute(pNode, "du"))
                {
                    pMaterialResource.SetDefaultdu(XmlHelper.GetIntAttribute(pNode, "du"));
                }

                // Setting Current pMaterialResource.dv if there is difference between original DEFAUIT.
                if (XmlHelper.HasAttribute(pNode, "dv"))
                {
                    pMaterialResource.SetDefaultdv(XmlHelper.GetIntAttribute(pNode, "dv"));
                }
            }
            catch (FormatException pException)
            {
                // Rethrown with the material or category name added so a bad value in the file can
                // be traced; the original stack is not kept.
                throw new FormatException(pException.Message + Environment.NewLine + "Material: " + pMaterialResource.Name);
            }
        }

        #region Add functions

        /// <summary>
        /// Adds a new material category.
        /// </summary>
        /// <param name="pCategoryName">The new material category name.</param>
        /// <returns>False if a material category with the given name already exists; true otherwise</returns>
        public static bool AddNewMaterialCategory(string pCategoryName)
        {
            // A new category starts as a copy of DEFAULT's values.
            if (mMaterialCategories.ContainsResource(pCategoryName))
            {
                // Already exists
                return false;
            }
            else
            {
                // Add new MaterialCategory
                mMaterialCategories.Add(new MaterialResource(pCategoryName, mDefaultCategory));
                return true;
            }
        }

        /// <summary>
        /// Adds a new material.
        /// </summary>
        /// <param name="pName">The new material name.</param>
        /// <param name="pCategoryName">The Material Category name.</param>
        /// <returns>False if a material with the given name already exists or if the material category does not exists; true otherwise</returns>
        public static bool AddNewMaterial(string pName, string pCategoryName)
        {
            if (mMaterials.ContainsResource(pName))
            {
                // Already exists
                return false;
            }
            else
            {
                // Find Material Category with name
                if (mMaterialCategories.ContainsResource(pCategoryName))
                {
                    // Add new Material
                    mMaterials.Add(new MaterialResource(pName, pCategoryName, mMaterialCategories[pCategoryName]));
                }
                else
                {
                    return false;
                }

                return true;
            }
        }


        /// <summary>
        /// Copies a material by constructor.
        /// </summary>
        /// <param name="pNewName">The new material name.</param>
        /// <param name="pOldName">The old material name.</param>
        /// <returns>False if a material with the old name is not exist.</returns>
        public static bool CopyMaterial(string pNewName, string pOldName)
        {
            if (!mMaterials.ContainsResource(pOldName))
            {
                return false;
            }
            else
            {
                // The source is taken first, as it is removed below when copied onto its own name.
                MaterialResource lOldMaterial = mMaterials[pOldName];

                // If already exists the new material, the add throw an exception. We need to handle this situation explicitly.
                // The existing material is going to overwrite with the new one.
                if (mMaterials.ContainsResource(pNewName))
                {
                    // An existing material with the new name is replaced, but group references to
                    // that name stay and point at the new copy.
                    mMaterials.Remove(mMaterials[pNewName]);
                }

                // Add new material
                // Copy by constructor
                mMaterials.Add(new MaterialResource(pNewName, lOldMaterial.CategoryName, lOldMaterial));
                return true;
            }
        }

        /// <summary>
        /// Adds a material group.
        /// </summary>
        /// <param name="pName">The MaterialGroup element key in the dictionary (mMaterialGroups).</param>
        /// <returns>False if a material group with the given name already exists.</returns>
        public static bool AddMaterialGroup(string pName)
        {
            if (mMaterialGroups.ContainsKey(pName))
            {
                return false;
            }
            else
            { 
                // Add a material group key into the mMaterialGroups.
                mMaterialGroups.Add(pName, new List<string>());

                // Add for groupName represented key in mMaterialRefDisplayNames a dictionary instance.
                // Such: material key, value: displayname
                mMaterialRefDisplayNames.Add(pName, new Dictionary<string, string>());

                return true;
            }
        }

        /// <summary>
        /// Adds a material to the material group.
        /// </summary>
        /// <param name="pGroupName">Material Group name.</param>
        /// <param name="pMaterialName">Material name.</param>
        /// <returns>False if 
        ///      the material group not available
        ///      or 
        ///      if the material is not available.
        /// </returns>
        public static bool AddMaterialToMaterialGroup(string pGroupName, string pMaterialName)
        {
            if (!mMaterialGroups.ContainsKey(pGroupName))
            {
                return false;
            }
            else
            {
                if (!mMaterials.ContainsResource(pMaterialName))
                {
                    return false;
                }
                else
                {
                    // No duplicate check here, unlike loading, so the same material can be listed
                    // twice in a group.
                    mMaterialGroups[pGroupName].Add(pMaterialName);
                    return true;
                }

            }
        }

        /// <summary>
        /// Adds a material to the material group and the displayed materials.
        /// </summary>
        /// <param name="pGroupName">Material Group name.</param>
        /// <param name="pMaterialName">Material name.</param>
        /// <param name="pDisplayName">Displaty name</param>
        /// <returns>False if 
        ///      the material group not available
        ///      or 
        ///      if the material is not available.
        /// </returns>
        public static bool AddMaterialToMaterialGroup(string pGroupName, string pMaterialName, string pDisplayName)
        {
            if (!mMaterialGroups.ContainsKey(pGroupName))
            {
                return false;
            }
            else
            {
                if (!mMaterials.ContainsResource(pMaterialName))
                {
                    return false;
                }
                else
                {
                    mMaterialGroups[pGroupName].Add(pMaterialName);
                    // A display name the material already has in the group is replaced.
                    mMaterialRefDisplayNames[pGroupName][pMaterialName] = pDisplayName;
                    return true;
                }

            }
        }
        #endregion Add functions

        #region Remove functions

        /// <summary>
        /// Removes a material from the material group.
        /// </summary>
        /// <param name="pGroupName">Material Group name.</param>
        /// <param name="pMaterialName">Material name.</param>
        public static void RemoveMaterialFromMaterialGroup(string pGroupName, string pMaterialName)
        {
            if (mMaterialGroups.ContainsKey(pGroupName))
            {
                if (mMaterialGroups[pGroupName].Contains(pMaterialName))
                {
                    mMaterialGroups[pGroupName].Remove(pMaterialName);
                }

                // We need to remove explicitly from dictionary otherwise problem could occur in UI.
                if (mMaterialRefDisplayNames[pGroupName].ContainsKey(pMaterialName))
                {
                    mMaterialRefDisplayNames[pGroupName].Remove(pMaterialName);
                }
            }
        }

        /// <summary>
        /// Removes materials from material group.
        /// </summary>
        /// <param name="pGroupName">Material Group name.</param>
        /// <param name="pMaterials">Material names.</param>
        public static void RemoveMaterialsFromMaterialGroup(string pGroupName, List<string> pMaterials)
        {
            foreach (string lCurrentMaterial in pMaterials)
	        {
		        Resources.RemoveMaterialFromMaterialGroup(pGroupName, lCurrentMaterial);
	        }
        }

        #endregion Remove functions

        #region Load

        /// <summary>
        /// Loads a material resource file and the root directory is the mApplicationStartupPath.
        /// </summary>
        /// <param name="pPath">Path to */PathFinder.xml.</param>
        /// <exception cref="System.NullReferenceException">Throws exception if the DEFAULT material category is missing.</exception>
        /// <exception cref="System.ArgumentNullException">Throws exception if the DEFAULT material category is not included every attribute.</exception>
        public static void LoadResources(string pPath)
        {
            // Modified the root directory to the startup path of the application.
            // Otherwise the resources root directory is going to be the dataserver/[client] directory.
            // We need the root directory where the resources (Entities, Components, Materials, etc.) reside else the resources can't be found. 
            LoadResources(pPath, Application.StartupPath);

            // Need to set root 
            mRoot = Application.StartupPath;
        }

        /// <summary>
        /// Loads a material resource file.
        /// </summary>
        /// <param name="pPath">Path to */PathFinder.xml.</param>
        /// <param name="pRoot">Root directory.</param>
        /// <exception cref="System.NullReferenceException">Throws exception if the DEFAULT material category is missing.</exception>
        /// <exception cref="System.ArgumentNullException">Throws exception if the DEFAULT material category is not included every attribute.</exception>
        public static void LoadResources(string pPath, string pRoot)
        {
            mRoot = pRoot;
            mResourcesLoaded = false;

            XmlDocument lXmlDocument = new XmlDocument();
            lXmlDocument.Load(pPath);

            mMaterials = new ResourceGroup<MaterialResource>();
            mMaterialCategories = new ResourceGroup<MaterialResource>();
            mMaterialGroups = new Dictionary<string, List<string>>();
            mMaterialRefDisplayNames = new Dictionary<string, Dictionary<string, string>>();

            // This node is a must.
            XmlNode lDefaultCategory = lXmlDocument.DocumentElement.SelectSingleNode("MaterialCategories/MaterialCategory[@ID='DEFAULT']");
            // DEFAULT is required because every category, and every material whose category is
            // unknown, takes its starting values from it.
            if (lDefaultCategory == null)
            {
                throw new NullReferenceException("Missing DEFAULT MaterialCategory node in the xml.");
            }

            // Every attribute is required on DEFAULT since it is the only source of values that no
            // other level supplies; a missing one throws before any parsing happens.
            if (!XmlHelper.HasAttribute(lDefaultCategory, "RGB") 
                || !XmlHelper.HasAttribute(lDefaultCategory, "SpecularColorRGB") 
                || !XmlHelper.HasAttribute(lDefaultCategory, "EmissiveColorRGB") 
                || !XmlHelper.HasAttribute(lDefaultCategory, "SpecularPower") 
                || !XmlHelper.HasAttribute(lDefaultCategory, "Opacity") 
                || !XmlHelper.HasAttribute(lDefaultCategory, "TextureEnabled") 
                || !XmlHelper.HasAttribute(lDefaultCategory, "TexImage") 
                || !XmlHelper.HasAttribute(lDefaultCategory, "TexScaleX") 
                || !XmlHelper.HasAttribute(lDefaultCategory, "TexScaleY") 
                || !XmlHelper.HasAttribute(lDefaultCategory, "TexRot") 
                || !XmlHelper.HasAttribute(lDefaultCategory, "TexMirX") 
                || !XmlHelper.HasAttribute(lDefaultCategory, "TexMirY") 
                || !XmlHelper.HasAttribute(lDefaultCategory, "MixColor") 
                || !XmlHelper.HasAttribute(lDefaultCategory, "DoubleFaced") 
                || !XmlHelper.HasAttribute(lDefaultCategory, "LightingEnabled") 
                || !XmlHelper.HasAttribute(lDefaultCategory, "du") 
                || !XmlHelper.HasAttribute(lDefaultCategory, "dv"))
            {
                throw new ArgumentNullException("The DEFAULT MaterialCategory does not contain every material attribute.");
            }

            // The texture path is joined with the root at load time, so the stored value is a full
            // path; saving passes mRoot so the serializer can relate it back to the root.
            mDefaultCategory = new MaterialResource("DEFAULT",
                ParseColor(XmlHelper.GetAttribute(lDefaultCategory, "RGB")),
                ParseColor(XmlHelper.GetAttribute(lDefaultCategory, "SpecularColorRGB")),
                ParseColor(XmlHelper.GetAttribute(lDefaultCategory, "EmissiveColorRGB")),
                XmlHelper.GetFloatAttribute(lDefaultCategory, "SpecularPower"),
                XmlHelper.GetFloatAttribute(lDefaultCategory, "Opacity"),
                XmlHelper.GetBoolAttribute(lDefaultCategory, "TextureEnabled"),
                Path.Combine(pRoot, XmlHelper.GetAttribute(lDefaultCategory, "TexImage")),
                XmlHelper.GetFloatAttribute(lDefaultCategory, "TexScaleX"),
                XmlHelper.GetFloatAttribute(lDefaultCategory, "TexScaleY"),
                XmlHelper.GetFloatAttribute(lDefaultCategory, "TexRot"),
                XmlHelper.GetBoolAttribute(lDefaultCategory, "TexMirX"),
                XmlHelper.GetBoolAttribute(lDefaultCategory, "TexMirY"),
                XmlHelper.GetBoolAttribute(lDefaultCategory, "MixColor"),
                XmlHelper.GetBoolAttribute(lDefaultCategory, "DoubleFaced"),
                XmlHelper.GetBoolAttribute(lDefaultCategory, "LightingEnabled"),
                XmlHelper.GetIntAttribute(lDefaultCategory, "du"),
                XmlHelper.GetIntAttribute(lDefaultCategory, "dv"));


            // Load each category.
            XmlNode lMaterialCategories = lXmlDocument.DocumentElement.SelectSingleNode("MaterialCategories");
            // A file without MaterialCategories still loads; then only DEFAULT exists and every
            // material falls back to it.
            if (lMaterialCategories != null)
            {
                // Iterate over each category node.
                foreach (XmlNode lCategoryNode in lMaterialCategories.ChildNodes)
                {
                    // Not care about other than materialCategory node.
                    if ((lCategoryNode.Name == "MaterialCategory") 
                        && (lCategoryNode.Attributes["ID"].Value != "DEFAULT") 
                        && !(lCategoryNode.Attributes["ID"].Value.Trim().Equals(string.Empty)))
                    {
                        string lCategoryID = XmlHelper.GetAttribute(lCategoryNode, "ID");

                        // The category is built from DEFAULT first and only the attributes present
                        // on its node overwrite those values.
                        mMaterialCategories.Add(new MaterialResource(lCategoryID, mDefaultCategory));
                        // Sets current material category attributes
                        SetDefaultMaterialResourcesIfNeed(mMaterialCategories[lCategoryID], lCategoryNode, pRoot);
                    }
                }
            }

            // Load each material.
            XmlNode lMaterials = lXmlDocument.DocumentElement.SelectSingleNode("Materials");
            // Materials are read after categories so that the Category lookup below can find every
            // category defined in the file, whatever their order.
            if (lMaterials != null)
            {
                // Iterate over each material node.
                foreach (XmlNode lMatNode in lMaterials.ChildNodes)
                {
                    // sanity check
                    if ((lMatNode.Name == "Material") && !(lMatNode.Attributes["Name"].Value.Trim().Equals(string.Empty)))
                    {
                        string lMatName = XmlHelper.GetAttribute(lMatNode, "Name");
                        string lMatCategory = XmlHelper.GetAttribute(lMatNode, "Category");

                        // Is there such category
                        if (mMaterialCategories.ContainsResource(lMatCategory))
                        {
                            mMaterials.Add(new MaterialResource(lMatName, lMatCategory, mMaterialCategories[lMatCategory]));

                            // Sets current material attributes
                            SetDefaultMaterialResourcesIfNeed(mMaterials[lMatName], lMatNode, pRoot);
                                
                        }
                        // If there is no such category
                        else
                        {
                            // Create with default category
                            mMaterials.Add(new MaterialResource(lMatName, mDefaultCategory));
                            // Sets current material attributes
                            SetDefaultMaterialResourcesIfNeed(mMaterials[lMatName], lMatNode, pRoot);
                                
                        }
                    }
                }
            }


            // Loading each material group.
            XmlNode lMaterialGroupsNode = lXmlDocument.DocumentElement.SelectSingleNode("MaterialGroups");
            // Groups are read last; a MaterialRef naming no loaded material is skipped.
            if (lMaterialGroupsNode != null)
            {
                foreach (XmlNode lMaterialGroup in lMaterialGroupsNode.SelectNodes("MaterialGroup"))
                {
                    // The material group is identified 
                    //  by name attribute
                    string lGroupName = XmlHelper.GetAttribute(lMaterialGroup, "Name");

                    // Initalize and add the new material group into the dictionary object.
                    Resources.AddMaterialGroup(lGroupName);

                    foreach (XmlNode lMatRef in lMaterialGroup.SelectNodes("MaterialRef"))
                    {
                        // reference to an materialname in the DisplayMaterialGroup
                        string lMaterial = XmlHelper.GetAttribute(lMatRef, "Name");

                        // One group can contain only one reference once.
                        if (!mMaterialGroups[lGroupName].Contains(lMaterial) && mMaterials.ContainsResource(lMaterial))
                        {
                            mMaterialGroups[lGroupName].Add(lMaterial);
                        }

                        // It is possible to specify displayed name into the element MaterialRef
                        if (XmlHelper.HasAttribute(lMatRef, "DisplayName"))
                        {
                            // Heleper displayed name for the current material.
                            string lDisplayName = XmlHelper.GetAttribute(lMatRef, "DisplayName");

                            // When a reference repeats with a DisplayName, the last one in the
                            // file wins.
                            if (!mMaterialRefDisplayNames[lGroupName].ContainsKey(lMaterial))
                            {
                                mMaterialRefDisplayNames[lGroupName].Add(lMaterial, lDisplayName);
                            }
                            else
                            {
                                mMaterialRefDisplayNames[lGroupName][lMaterial] = lDisplayName;
                            }
                        }
                    }
                }
            }

            // The flag is set only at the end, so if any step above throws, the public getters
            // keep refusing access.
            mResourcesLoaded = true;
        }

        #endregion Load

        #region Save

        /// <summary>
        /// Saves Material Resource file.
        /// </summary>
        /// <param name="pPath">Path to PathFinder.xml.</param>
        public static void SaveResources(string pPath)
        {
            XmlDocument doc = new XmlDocument();

            // Create Root node
            XmlNode lRootNode = doc.CreateElement("Resources");
            doc.AppendChild(lRootNode);

            // Create Material Categories.
            XmlNode lMaterialCategories = doc.CreateElement("MaterialCategories");
            lRootNode.AppendChild(lMaterialCategories);

            // Serialize DEFAULT category
            lMaterialCategories.AppendChild(mDefaultCategory.SerializeResource(doc, "MaterialCategory", true, mRoot));

            // serialize others
            foreach (MaterialResource currentCategory in mMaterialCategories)
            {
                // DEFAULT is not loaded among these, it has been already serialized
                lMaterialCategories.AppendChild(currentCategory.SerializeResource(mDefaultCategory, doc, "MaterialCategory", true, mRoot));
            }

            // Create Materials.
            XmlNode lMaterialsNode = doc.CreateElement("Materials");
            lRootNode.AppendChild(lMaterialsNode);

            // Process Materials
            foreach (MaterialResource currentMat in mMaterials)
            {
                // Materials are written against their category, or DEFAULT when the category name
                // is empty; a category name not among the categories throws here.
                lMaterialsNode.AppendChild(currentMat.SerializeResource((string.IsNullOrEmpty(currentMat.CategoryName) ? mDefaultCategory : mMaterialCategories[currentMat.CategoryName]), doc, "Material", false, mRoot));
            }


            // Create Material Groups.
            XmlNode lMaterialGroupsNode = doc.CreateElement("MaterialGroups");
            lRootNode.AppendChild(lMaterialGroupsNode);

            // Process MaterialGroups.
            foreach (string group in mMaterialGroups.Keys)
            {
                XmlNode materialGroupNode = doc.CreateElement("MaterialGroup");
                XmlHelper.AddAttribute(materialGroupNode, "Name", group);
                lMaterialGroupsNode.AppendChild(materialGroupNode);

                // Groups made by AddMaterialGroup always have an entry, so this check only guards
                // entries put in some other way.
                bool lHasDisplayName = mMaterialRefDisplayNames.ContainsKey(group);

                mMaterialGroups[group].ForEach(matRef =>
                {
                    XmlNode materialRefNode = doc.CreateElement("MaterialRef");
                    XmlHelper.AddAttribute(materialRefNode, "Name", matRef);
                    // Do I have displayed name for material?
                    if (lHasDisplayName && mMaterialRefDisplayNames[group].ContainsKey(matRef))
                    {
                        XmlHelper.AddAttribute(materialRefNode, "DisplayName", mMaterialRefDisplayNames[group][matRef]);
                    }
                    materialGroupNode.AppendChild(materialRefNode);
                });
            }

            // Write the serialized xml to the file.
            doc.Save(pPath);
        }
        #endregion Save

        #region Update Material 

        /// <summary>
        /// Updates specified material RGB.
        /// </summary>
        /// <param name="pMateriaName">The material name.</param>
        /// <param name="pColor">The new specified material color.</param>
        /// <returns>False if the specified material not available.</returns>
        public static bool UpdateMaterialRGB(string pMateriaName, Color pColor)
        {
            // Is my Material Exist?
            if (mMaterials.ContainsResource(pMateriaName))
            {
                // Could not create flymweight object, because the separated functions will be pollute the memory.
                Resources.UpdateMaterialResourceRGB(mMaterials[pMateriaName], pColor);
            }
            else
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Updates specified material SpecularColor.
        /// </summary>
        /// <param name="pMateriaName">The material name.</param>
        /// <param name="pColor">The new specified material color.</param>
        /// <returns>False if the specified material not available.</returns>
        public static bool UpdateMaterialSpecularColor(string pMateriaName, Color pColor)
        {
            // Is my Material Exist?
            if (mMaterials.ContainsResource(pMateriaName))
            {
                // Could not create flymweight object, because the separated functions will be pollute the memory.
                Resources.UpdateMaterialResourceSpecularColor(mMaterials[pMateriaName], pColor);
            }
            else
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Updates specified material EmissiveColor.
        /// </summary>
        /// <param name="pMateriaName">The material name.</param>
        /// <param name="pColor">The new specified material color.</param>
        /// <returns>False if the specified material not available.</returns>
        public static bool UpdateMaterialEmissiveColor(string pMateriaName, Color pColor)
        {
            // Is my Material Exist?
            if (mMaterials.ContainsResource(pMateriaName))
            {
                // Could not create flymweight object, because the separated functions will be pollute the memory.
                Resources.UpdateMaterialResourceEmissiveColor(mMaterials[pMateriaName], pColor);
            }
            else
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Updates specified material SpecularPower.
        /// </summary>
        /// <param name="pMateriaName">The material name.</param>
        /// <param name="pSpecularPower">The new specified material SpecularPower.</param>
        /// <returns>False if the specified material not available.</returns>
        public static bool UpdateMaterialSpecularPower(string pMateriaName, float pSpecularPower)
        {
            // Is my Material Exist?
            if (mMaterials.ContainsResource(pMateriaName))
            {
                // Could not create flymweight object, because the separated functions will be pollute the memory.
                Resources.UpdateMaterialResourceSpecularPower(mMaterials[pMateriaName], pSpecularPower);
            }
            else
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Updates specified material Opacity.
        /// </summary>
        /// <param name="pMateriaName">The material name.</param>
        /// <param name="pOpacity">The new specified material Opacity.</param>
        /// <returns>False if the specified material not available.</returns>
        public static bool UpdateMaterialOpacity(string pMateriaName, float pOpacity)
        {
            // Is my Material Exist?
            if (mMaterials.ContainsResource(pMateriaName))
            {
                // Could not create flymweight object, because the separated functions will be pollute the memory.
                Resources.UpdateMaterialResourceOpacity(mMaterials[pMateriaName], pOpacity);
            }
            else
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Updates specified material TextureEnabled.
        /// </summary>
        /// <param name="pMateriaName">The material name.</param>
        /// <param name="pTextureEnabled">The new specified material TextureEnabled.</param>
        /// <returns>False if the specified material not available.</returns>
        public static bool UpdateMaterialTextureEnabled(string pMateriaName, bool pTextureEnabled)
        {
            // Is my Material Exist?
            if (mMaterials.ContainsResource(pMateriaName))
            {
                // Could not create flymweight object, because the separated functions will be pollute the memory.
                Resources.UpdateMaterialResourceTextureEnabled(mMaterials[pMateriaName], pTextureEnabled);
            }
            else
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Updates specified material TextureFullPath.
        /// </summary>
        /// <param name="pMateriaName">The material name.</param>
        /// <param name="pTextureFullPath">The new specified material TextureFullPath.</param>
        /// <returns>False if the specified material not available.</returns>
        public static bool UpdateMaterialTextureFullPath(string pMateriaName, string pTextureFullPath)
        {
            // Is my Material Exist?
            if (mMaterials.ContainsResource(pMateriaName))
            {
                // Could not create flymweight object, because the separated functions will be pollute the memory.
                Resources.UpdateMaterialResourceTextureFullPath(mMaterials[pMateriaName], pTextureFullPath);
            }
            else
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Updates specified material TextureScaleX.
        /// </summary>
        /// <param name="pMateriaName">The material name.</param>
        /// <param name="pTextureScaleX">The new specified material TextureScaleX.</param>
        /// <returns>False if the specified material not available.</returns>
        public static bool UpdateMaterialTextureScaleX(string pMateriaName, float pTextureScaleX)
        {
            // Is my Material Exist?
            if (mMaterials.ContainsResource(pMateriaName))
            {
                // Could not create flymweight object, because the separated functions will be pollute the memory.
                Resources.UpdateMaterialResourceTextureScaleX(mMaterials[pMateriaName], pTextureScaleX);
            }
            else
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Updates specified material TextureScaleY.
        /// </summary>
        /// <param name="pMateriaName">The material name.</param>
        /// <param name="pTextureScaleY">The new specified material TextureScaleY.</param>
        /// <returns>False if the specified material not available.</returns>
        public static bool UpdateMaterialTextureScaleY(string pMateriaName, float pTextureScaleY)
        {
            // Is my Material Exist?
            if (mMaterials.ContainsResource(pMateriaName))
            {
                // Could not create flymweight object, because the separated functions will be pollute the memory.
                Resources.UpdateMaterialResourceTextureScaleY(mMaterials[pMateriaName], pTextureScaleY);
            }
            else
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Updates specified material TextureRotation.
        /// </summary>
        /// <param name="pMateriaName">The material name.</param>
        /// <param name="pTextureRotation">The new specified material TextureRotation.</param>
        /// <returns>False if the specified material not available.</returns>
        public static bool UpdateMaterialTextureRotation(string pMateriaName, float pTextureRotation)
        {
            // Is my Material Exist?
            if (mMaterials.ContainsResource(pMateriaName))
            {
                // Could not create flymweight object, because the separated functions will be pollute the memory.
                Resources.UpdateMaterialResourceTextureRotation(mMaterials[pMateriaName], pTextureRotation);
            }
            else
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Updates specified material TextureMirrorX.
        /// </summary>
        /// <param name="pMateriaName">The material name.</param>
        /// <param name="pTextureMirrorX">The new specified material TextureMirrorX.</param>
        /// <returns>False if the specified material not available.</returns>
        public static bool UpdateMaterialTextureMirrorX(string pMateriaName, bool pTextureMirrorX)
        {
            // Is my Material Exist?
            if (mMaterials.ContainsResource(pMateriaName))
            {
                // Could not create flymweight object, because the separated functions will be pollute the memory.
                Resources.UpdateMaterialResourceTextureMirrorX(mMaterials[pMateriaName], pTextureMirrorX);
            }
            else
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Updates specified material TextureMirrorY.
        /// </summary>
        /// <param name="pMateriaName">The material name.</param>
        /// <param name="pTextureMirrorY">The new specified material TextureMirrorY.</param>
        /// <returns>False if the specified material not available.</returns>
        public static bool UpdateMaterialTextureMirrorY(string pMateriaName, bool pTextureMirrorY)
        {
            // Is my Material Exist?
            if (mMaterials.ContainsResource(pMateriaName))
            {
                // Could not create flymweight object, because the separated functions will be pollute the memory.
                Resources.UpdateMaterialResourceTextureMirrorY(mMaterials[pMateriaName], pTextureMirrorY);
            }
            else
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Updates specified material DoubleFaced.
        /// </summary>
        /// <param name="pMateriaName">The material name.</param>
        /// <param name="pDoubleFaced">The new specified material pDoubleFaced.</param>
        /// <returns>False if the specified material not available.</returns>
        public static bool UpdateMaterialDoubleFaced(string pMateriaName, bool pDoubleFaced)
        {
            // Is my Material Exist?
            if (mMaterials.ContainsResource(pMateriaName))
            {
                // Could not create flymweight object, because the separated functions will be pollute the memory.
                Resources.UpdateMaterialResourceDoubleFaced(mMaterials[pMateriaName], pDoubleFaced);
            }
            else
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Updates specified material LightingEnabled.
        /// </summary>
        /// <param name="pMateriaName">The material name.</param>
        /// <param name="pLightingEnabled">The new specified material pLightingEnabled.</param>
        /// <returns>False if the specified material not available.</returns>
        public static bool UpdateMaterialLightingEnabled(string pMateriaName, bool pLightingEnabled)
        {
            // Is my Material Exist?
            if (mMaterials.ContainsResource(pMateriaName))
            {
                // Could not create flymweight object, because the separated functions will be pollute the memory.
                Resources.UpdateMaterialResourceLightingEnabled(mMaterials[pMateriaName], pLightingEnabled);
            }
            else
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Updates specified material MixColor.
        /// </summary>
        /// <param name="pMateriaName">The material name.</param>
        /// <param name="pMixColor">The new specified material pMixColor.</param>
        /// <returns>False if the specified material not available.</returns>
        public static bool UpdateMaterialMixColor(string pMateriaName, bool pMixColor)
        {
            // Is my Material Exist?
            if (mMaterials.ContainsResource(pMateriaName))
            {
                // Could not create flymweight object, because the separated functions will be pollute the memory.
                Resources.UpdateMaterialResourceMixColor(mMaterials[pMateriaName], pMixColor);
            }
            else
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Updates specified material du.
        /// </summary>
        /// <param name="pMateriaName">The material name.</param>
        /// <param name="pdu">The new specified material pdu.</param>
        /// <returns>False if the specified material not available.</returns>
        public static bool UpdateMaterialdu(string pMateriaName, int pdu)
        {
            // Is my Material Exist?
            if (mMaterials.ContainsResource(pMateriaName))
            {
                // Could not create flymweight object, because the separated functions will be pollute the memory.
                Resources.UpdateMaterialResourcedu(mMaterials[pMateriaName], pdu);
            }
            else
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Updates specified material dv.
        /// </summary>
        /// <param name="pMateriaName">The material name.</param>
        /// <param name="pdv">The new specified material pdv.</param>
        /// <returns>False if the specified material not available.</returns>
        public static bool UpdateMaterialdv(string pMateriaName, int pdv)
        {
            // Is my Material Exist?
            if (mMaterials.ContainsResource(pMateriaName))
            {
                // Could not create flymweight object, because the separated functions will be pollute the memory.
                Resources.UpdateMaterialResourcedv(mMaterials[pMateriaName], pdv);
            }
            else
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Updates specified material.
        /// </summary>
        /// <param name="pMateriaName">The material name.</param>
        /// <param name="pRGB">The new RGB value for the specified material.</param>
        /// <param name="pSpecularColor">The new SpecularColor value for the specified material.</param>
        /// <param name="pEmissiveColor">The new EmissiveColor value for the specified material.</param>
        /// <param name="pSpecularPower">The new SpecularPower value for the specified material.</param>
        /// <param name="pOpacity">The new Opacity value for the specified material.</param>
        /// <param name="pTextureEnabled">The new TextureEnabled value for the specified material.</param>
        /// <param name="pTextureFullPath">The new TextureFullPath value for the specified material.</param>
        /// <param name="pTextureScaleX">The new TextureScaleX value for the specified material.</param>
        /// <param name="pTextureScaleY">The new TextureScaleY value for the specified material.</param>
        /// <param name="pTextureRotation">The new TextureRotation value for the specified material.</param>
        /// <param name="pTextureMirrorX">The new TextureMirrorX value for the specified material.</param>
        /// <param name="pTextureMirrorY">The new TextureMirrorY value for the specified material.</param>
        /// <param name="pDoubleFaced">The new DoubleFaced value for the specified material.</param>
        /// <param name="pLightingEnabled">The new LightingEnabled value for the specified material.</param>
        /// <param name="pMixColor">The new MixColor value for the specified material.</param>
        /// <param name="pdu">The new du value for the specified material.</param>
        /// <param name="pdv">The new dv value for the specified material.</param>
        /// <returns>False if the specified material not available.</returns>
        public static bool UpdateMaterial(string pMateriaName, Color pRGB, Color pSpecularColor, Color pEmissiveColor, float pSpecularPower, float pOpacity,
            bool pTextureEnabled, string pTextureFullPath, float pTextureScaleX, float pTextureScaleY, float pTextureRotation, 
            bool pTextureMirrorX, bool pTextureMirrorY, bool pDoubleFaced, bool pLightingEnabled, bool pMixColor, int pdu, int pdv)
        {
            // is my material exist?
            if (mMaterials.ContainsResource(pMateriaName))
            {
                // Could not create flymweight object, because the separated functions will be pollute the memory.
                mMaterials[pMateriaName].DiffuseColor = pRGB;
                mMaterials[pMateriaName].SpecularColor = pSpecularColor ;
                mMaterials[pMateriaName].EmissiveColor = pEmissiveColor ;
                mMaterials[pMateriaName].SpecularPower = pSpecularPower ;
                mMaterials[pMateriaName].Opacity = pOpacity ;
                mMaterials[pMateriaName].TextureEnabled = pTextureEnabled ;
                mMaterials[pMateriaName].TextureFullPath = pTextureFullPath;
                mMaterials[pMateriaName].TextureScaleX = pTextureScaleX ;
                mMaterials[pMateriaName].TextureScaleY = pTextureScaleY;
                mMaterials[pMateriaName].TextureRotation = pTextureRotation;
                mMaterials[pMateriaName].TextureMirrorX = pTextureMirrorX;
                mMaterials[pMateriaName].TextureMirrorY = pTextureMirrorY;
                mMaterials[pMateriaName].DoubleFaced = pDoubleFaced;
                mMaterials[pMateriaName].LightingEnabled = pLightingEnabled;
                mMaterials[pMateriaName].MixColor = pMixColor;
                mMaterials[pMateriaName].du = pdu;
                mMaterials[pMateriaName].dv = pdv;
            }
            else
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Resets specified material.
        /// </summary>
        /// <param name="pMateriaName">The material name.</param>
        public static void ResetMaterial(string pMateriaName)
        {
            // Throws if the name is unknown; unlike the Update methods it returns no false.
            mMaterials[pMateriaName].Reset();
        }

        /// <summary>
        /// Not test. Generic function, which is used for update material.
        /// </summary>
        /// <param name="pMateriaName">The material name.</param>
        /// <param name="pParams">The settings of the material.</param>
        public static void UpdateMaterial(string pMateriaName, Dictionary<object, object> pParams)
        {
            // Unknown keys are ignored and a missing material throws on the first known key;
            // values set before a failing cast stay set.
            foreach (KeyValuePair<object, object> lMatItem in pParams)
            {
                if (lMatItem.Key.ToString().Equals("RGB"))
                {
                    mMaterials[pMateriaName].DiffuseColor = (Color)lMatItem.Value;
                }
                else if (lMatItem.Key.ToString().Equals("SpecularColorRGB"))
	            {
                    mMaterials[pMateriaName].SpecularColor = (Color)lMatItem.Value;
	            }
                else if (lMatItem.Key.ToString().Equals("EmissiveColorRGB"))
                {
                    mMaterials[pMateriaName].EmissiveColor = (Color)lMatItem.Value;
                }
                else if (lMatItem.Key.ToString().Equals("SpecularPower"))
                {
                    // Invariant culture, so a string value must use a dot as the decimal
                    // separator, e.g. "0.5".
                    mMaterials[pMateriaName].SpecularPower = Convert.ToSingle(lMatItem.Value, CultureInfo.InvariantCulture);
                }
                else if (lMatItem.Key.ToString().Equals("Opacity"))
                {
                    mMaterials[pMateriaName].Opacity = Convert.ToSingle(lMatItem.Value, CultureInfo.InvariantCulture);
                }
                else if (lMatItem.Key.ToString().Equals("TextureEnabled"))
                {
                    mMaterials[pMateriaName].TextureEnabled = Convert.ToBoolean(lMatItem.Value);
                }
                else if (lMatItem.Key.ToString().Equals("TexImage"))
                {
                    // Taken as given; unlike loading, no root is joined to it.
                    mMaterials[pMateriaName].TextureFullPath = lMatItem.Value.ToString();
                }
                else if (lMatItem.Key.ToString().Equals("TexScaleX"))
                {
                    mMaterials[pMateriaName].TextureScaleX = Convert.ToSingle(lMatItem.Value, CultureInfo.InvariantCulture);
                }
                else if (lMatItem.Key.ToString().Equals("TexScaleY"))
                {
                    mMaterials[pMateriaName].TextureScaleY = Convert.ToSingle(lMatItem.Value, CultureInfo.InvariantCulture);
                }
                else if (lMatItem.Key.ToString().Equals("TexRot"))
                {
                    mMaterials[pMateriaName].TextureRotation = Convert.ToSingle(lMatItem.Value, CultureInfo.InvariantCulture);
                }
                else if (lMatItem.Key.ToString().Equals("TexMirX"))
                {
                    mMaterials[pMateriaName].TextureMirrorX = Convert.ToBoolean(lMatItem.Value);
                }
                else if (lMatItem.Key.ToString().Equals("TexMirY"))
                {
                    mMaterials[pMateriaName].TextureMirrorY = Convert.ToBoolean(lMatItem.Value);
                }
                else if (lMatItem.Key.ToString().Equals("MixColor"))
                {
                    mMaterials[pMateriaName].MixColor = Convert.ToBoolean(lMatItem.Value);
                }
                else if (lMatItem.Key.ToString().Equals("DoubleFaced"))
                {
                    mMaterials[pMateriaName].DoubleFaced = Convert.ToBoolean(lMatItem.Value);
                }
                else if (lMatItem.Key.ToString().Equals("LightingEnabled"))
                {
                    mMaterials[pMateriaName].LightingEnabled = Convert.ToBoolean(lMatItem.Value);
                }
                else if (lMatItem.Key.ToString().Equals("du"))
                {
                    mMaterials[pMateriaName].du = Convert.ToInt32(lMatItem.Value);
                }
                else if (lMatItem.Key.ToString().Equals("dv"))
                {
                    mMaterials[pMateriaName].dv = Convert.ToInt32(lMatItem.Value);
                }
            }
        }

        /// <summary>
        /// Update material resource RGB.
        /// </summary>
        /// <param name="pMaterialResource">MaterialResource object.</param>
        /// <param name="pColor">Color object.</param>
        public static void UpdateMaterialResourceRGB(MaterialResource pMaterialResource, Color pColor)
        {
            pMaterialResource.DiffuseColor = pColor;
        }

        /// <summary>
        /// Update material resource SpecularColor.
        /// </summary>
        /// <param name="pMaterialResource">MaterialResource object.</param>
        /// <param name="pColor">Color object.</param>
        public static void UpdateMaterialResourceSpecularColor(MaterialResource pMaterialResource, Color pColor)
        {
            pMaterialResource.SpecularColor = pColor;
        }

        /// <summary>
        /// Update material resource EmissiveColor.
        /// </summary>
        /// <param name="pMaterialResource">MaterialResource object.</param>
        /// <param name="pColor">Color object.</param>
        public static void UpdateMaterialResourceEmissiveColor(MaterialResource pMaterialResource, Color pColor)
        {
            pMaterialResource.EmissiveColor = pColor;
        }

        /// <summary>
        /// Update material resource SpecularPower.
        /// </summary>
        /// <param name="pMaterialResource">MaterialResource object.</param>
        /// <param name="pSpecularPower">Float object.</param>
        public static void UpdateMaterialResourceSpecularPower(MaterialResource pMaterialResource, float pSpecularPower)
        {
            pMaterialResource.SpecularPower = pSpecularPower;
        }

        /// <summary>
        /// Update material resource Opacity.
        /// </summary>
        /// <param name="pMaterialResource">MaterialResource object.</param>
        /// <param name="pOpacity">Float object.</param>
        public static void UpdateMaterialResourceOpacity(MaterialResource pMaterialResource, float pOpacity)
        {
            pMaterialResource.Opacity = pOpacity;
        }

        /// <summary>
        /// Update material resource TextureEnabled.
        /// </summary>
        /// <param name="pMaterialResource">MaterialResource object.</param>
        /// <param name="pTextureEnabled">bool value.</param>
        public static void UpdateMaterialResourceTextureEnabled(MaterialResource pMaterialResource, bool pTextureEnabled)
        {
            pMaterialResource.TextureEnabled = pTextureEnabled;
        }

        /// <summary>
        /// Update material resource TextureFullPath.
        /// </summary>
        /// <param name="pMaterialResource">MaterialResource object.</param>
        /// <param name="pTextureFullPath">string object.</param>
        public static void UpdateMaterialResourceTextureFullPath(MaterialResource pMaterialResource, string pTextureFullPath)
        {
            pMaterialResource.TextureFullPath = pTextureFullPath;
        }

        /// <summary>
        /// Update material resource TextureScaleX.
        /// </summary>
        /// <param name="pMaterialResource">MaterialResource object.</param>
        /// <param name="pTextureScaleX">float object.</param>
        public static void UpdateMaterialResourceTextureScaleX(MaterialResource pMaterialResource, float pTextureScaleX)
        {
            pMaterialResource.TextureScaleX = pTextureScaleX;
        }

        /// <summary>
        /// Update material resource TextureScaleY.
        /// </summary>
        /// <param name="pMaterialResource">MaterialResource object.</param>
        /// <param name="pTextureScaleY">float object.</param>
        public static void UpdateMaterialResourceTextureScaleY(MaterialResource pMaterialResource, float pTextureScaleY)
        {
            pMaterialResource.TextureScaleY = pTextureScaleY;
        }

        /// <summary>
        /// Update material resource TextureRotation.
        /// </summary>
        /// <param name="pMaterialResource">MaterialResource object.</param>
        /// <param name="pTextureRotation">float object.</param>
        public static void UpdateMaterialResourceTextureRotation(MaterialResource pMaterialResource, float pTextureRotation)
        {
            pMaterialResource.TextureRotation = pTextureRotation;
        }

        /// <summary>
        /// Update material resource TextureMirrorX.
        /// </summary>
        /// <param name="pMaterialResource">MaterialResource object.</param>
        /// <param name="pTextureMirrorX">bool value.</param>
        public static void UpdateMaterialResourceTextureMirrorX(MaterialResource pMaterialResource, bool pTextureMirrorX)
        {
            pMaterialResource.TextureMirrorX = pTextureMirrorX;
        }

        /// <summary>
        /// Update material resource TextureMirrorY.
        /// </summary>
        /// <param name="pMaterialResource">MaterialResource object.</param>
        /// <param name="pTextureMirrorY">bool value.</param>
        public static void UpdateMaterialResourceTextureMirrorY(MaterialResource pMaterialResource, bool pTextureMirrorY)
        {
            pMaterialResource.TextureMirrorY = pTextureMirrorY;
        }

        /// <summary>
        /// Update material resource DoubleFaced.
        /// </summary>
        /// <param name="pMaterialResource">MaterialResource object.</param>
        /// <param name="pDoubleFaced">bool value.</param>
        public static void UpdateMaterialResourceDoubleFaced(MaterialResource pMaterialResource, bool pDoubleFaced)
        {
            pMaterialResource.DoubleFaced = pDoubleFaced;
        }

        /// <summary>
        /// Update material resource LightingEnabled.
        /// </summary>
        /// <param name="pMaterialResource">MaterialResource object.</param>
        /// <param name="pLightingEnabled">bool value.</param>
        public static void UpdateMaterialResourceLightingEnabled(MaterialResource pMaterialResource, bool pLightingEnabled)
        {
            pMaterialResource.LightingEnabled = pLightingEnabled;
        }

        /// <summary>
        /// Update material resource MixColor.
        /// </summary>
        /// <param name="pMaterialResource">MaterialResource object.</param>
        /// <param name="pMixColor">bool value.</param>
        public static void UpdateMaterialResourceMixColor(MaterialResource pMaterialResource, bool pMixColor)
        {
            pMaterialResource.MixColor = pMixColor;
        }

        /// <summary>
        /// Update material resource du.
        /// </summary>
        /// <param name="pMaterialResource">MaterialResource object.</param>
        /// <param name="pdu">int value.</param>
        public static void UpdateMaterialResourcedu(MaterialResource pMaterialResource, int pdu)
        {
            pMaterialResource.du = pdu;
        }

        /// <summary>
        /// Update material resource dv.
        /// </summary>
        /// <param name="pMaterialResource">MaterialResource object.</param>
        /// <param name="pdv">int value.</param>
        public static void UpdateMaterialResourcedv(MaterialResource pMaterialResource, int pdv)
        {
            pMaterialResource.dv = pdv;
        }

        /// <summary>
        /// Update material resource.
        /// </summary>
        /// <param name="pMaterialResource">MaterialResource object.</param>
        /// <param name="pRGB">RGB value.</param>
        /// <param name="pSpecularColor">SpecularColor value.</param>
        /// <param name="pEmissiveColor">EmissiveColor value.</param>
        /// <param name="pSpecularPower">SpecularPower value.</param>
        /// <param name="pOpacity">Opacity value.</param>
        /// <param name="pTextureEnabled">TextureEnabled value.</param>
        /// <param name="pTextureFullPath">TextureFullPath value.</param>
        /// <param name="pTextureScaleX">TextureScaleX value.</param>
        /// <param name="pTextureScaleY">TextureScaleY value.</param>
        /// <param name="pTextureRotation">TextureRotation value.</param>
        /// <param name="pTextureMirrorX">TextureMirrorX value.</param>
        /// <param name="pTextureMirrorY">TextureMirrorY value.</param>
        /// <param name="pDoubleFaced">DoubleFaced value.</param>
        /// <param name="pLightingEnabled">LightingEnabled value.</param>
        /// <param name="pMixColor">MixColor value.</param>
        /// <param name="pdu">du value.</param>
        /// <param name="pdv">dv value.</param>
        public static void UpdateMaterialResource(MaterialResource pMaterialResource, Color pRGB, Color pSpecularColor, Color pEmissiveColor, float pSpecularPower, float pOpacity,
            bool pTextureEnabled, string pTextureFullPath, float pTextureScaleX, float pTextureScaleY, float pTextureRotation,
            bool pTextureMirrorX, bool pTextureMirrorY, bool pDoubleFaced, bool pLightingEnabled, bool pMixColor, int pdu, int pdv)
        {
            pMaterialResource.DiffuseColor = pRGB;
            pMaterialResource.SpecularColor = pSpecularColor;
            pMaterialResource.EmissiveColor = pEmissiveColor;
            pMaterialResource.SpecularPower = pSpecularPower;
            pMaterialResource.Opacity = pOpacity;
            pMaterialResource.TextureEnabled = pTextureEnabled;
            pMaterialResource.TextureFullPath = pTextureFullPath;
            pMaterialResource.TextureScaleX = pTextureScaleX;
            pMaterialResource.TextureScaleY = pTextureScaleY;
            pMaterialResource.TextureRotation = pTextureRotation;
            pMaterialResource.TextureMirrorX = pTextureMirrorX;
            pMaterialResource.TextureMirrorY = pTextureMirrorY;
            pMaterialResource.DoubleFaced = pDoubleFaced;
            pMaterialResource.LightingEnabled = pLightingEnabled;
            pMaterialResource.MixColor = pMixColor;
            pMaterialResource.du = pdu;
            pMaterialResource.dv = pdv;
        }

        /// <summary>
        /// Resets material resource.
        /// </summary>
        /// <param name="pMaterialResource">MaterialResource object.</param>
        public static void ResetMaterial(MaterialResource pMaterialResource)
        {
            pMaterialResource.Reset();
        }

        #endregion Update Material
    }
}
