/*
 * Holds one material's settings (colours, specular power, opacity, texture path and placement,
 * mirroring, face and lighting flags, du and dv) and writes them as XML attributes. Each setting
 * lives in a ResourceItem, so a property setter records an override, SetDefault* changes the
 * fallback value, and Reset drops every override at once. A material is either written whole or
 * compared against an upper-level material. In the second case only the settings whose current
 * values differ from it are written, plus a Category attribute naming it. Name and CategoryName
 * are plain fields outside this default-and-override scheme.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Drawing;
using System.IO;

namespace Welnevan.AppFwExt.MaterialManager
{
    /// <summary>
    /// Implements IResource so that ResourceGroup can find materials by Name.
    /// </summary>
    public class MaterialResource : IResource
    {
        /// <summary>
        /// Set only by the constructors and has no setter, so a material with another name needs a
        /// new instance, for example through the copy constructor.
        /// </summary>
        string mName;
        /// <summary>
        /// Left null by the constructors that take no category.
        /// </summary>
        string mCategoryName;

        /// <summary>
        /// Each item holds a default plus an optional override, and the properties below read and
        /// write through them.
        /// </summary>
        ResourceItem<Color> mDiffuseColor;
        ResourceItem<Color> mSpecularColor;
        ResourceItem<Color> mEmissiveColor;
        ResourceItem<float> mSpecularPower;
        ResourceItem<float> mOpacity;
        ResourceItem<bool> mTextureEnabled;
        /// <summary>
        /// Holds the path as given; only the upper-level SerializeResource shortens it relative to
        /// a root.
        /// </summary>
        ResourceItem<string> mTextureFullPath;
        ResourceItem<float> mTextureScaleX;
        ResourceItem<float> mTextureScaleY;
        ResourceItem<float> mTextureRotation;
        ResourceItem<bool> mTextureMirrorX;
        ResourceItem<bool> mTextureMirrorY;
        ResourceItem<bool> mDoubleFaced;
        ResourceItem<bool> mLightingEnabled;

        /// <summary>
        /// Together with mTextureEnabled, decides whether DiffuseColor returns the stored colour or
        /// white.
        /// </summary>
        ResourceItem<bool> mMixColor;

        ResourceItem<int> mdu;
        ResourceItem<int> mdv;

        public string Name
        {
            get { return mName; }
        }

        /// <summary>
        /// Can be changed at any time, unlike Name. Neither Reset nor SerializeResource reads or
        /// writes it.
        /// </summary>
        public string CategoryName
        {
            get { return mCategoryName; }
            set { mCategoryName = value; }
        }

        /// <summary>
        /// Always the stored diffuse colour, whereas DiffuseColor may return white; the copy
        /// constructor uses this stored value.
        /// </summary>
        public Color RGB
        {
            get { return mDiffuseColor.Value; }
        }

        public Color DiffuseColor
        {
            get 
            {
                // With a texture enabled and MixColor off, the getter returns white instead of the
                // stored colour. A red material with TextureEnabled true and MixColor false reads
                // back as Color.White, and with MixColor true it reads as red.
                if (mTextureEnabled.Value && mMixColor.Value == false)
                {
                    return Color.White;
                }
                else
                {
                    return mDiffuseColor.Value;
                }
            }
            // Stores the colour even while the getter is returning white, so turning the texture
            // off or MixColor on shows it again.
            set { mDiffuseColor.UpdateValue(value); }
        }

        /// <summary>
        /// This and the properties below return the override if one is set and the default
        /// otherwise; their setters record an override that Reset can undo.
        /// </summary>
        public Color SpecularColor
        {
            get { return mSpecularColor.Value; }
            set { mSpecularColor.UpdateValue(value); }
        }

        public Color EmissiveColor
        {
            get { return mEmissiveColor.Value; }
            set { mEmissiveColor.UpdateValue(value); }
        }

        public float SpecularPower
        {
            get { return mSpecularPower.Value; }
            set { mSpecularPower.UpdateValue(value); }
        }

        public float Opacity
        {
            get { return mOpacity.Value; }
            set { mOpacity.UpdateValue(value); }
        }

        public bool TextureEnabled
        {
            get { return mTextureEnabled.Value; }
            set { mTextureEnabled.UpdateValue(value); }
        }

        public string TextureFullPath
        {
            get { return mTextureFullPath.Value; }
            set { mTextureFullPath.UpdateValue(value); }
        }

        public float TextureScaleX
        {
            get { return mTextureScaleX.Value; }
            set { mTextureScaleX.UpdateValue(value); }
        }

        public float TextureScaleY
        {
            get { return mTextureScaleY.Value; }
            set { mTextureScaleY.UpdateValue(value); }
        }

        public float TextureRotation
        {
            get { return mTextureRotation.Value; }
            set { mTextureRotation.UpdateValue(value); }
        }

        public bool TextureMirrorX
        {
            get { return mTextureMirrorX.Value; }
            set { mTextureMirrorX.UpdateValue(value); }
        }

        public bool TextureMirrorY
        {
            get { return mTextureMirrorY.Value; }
            set { mTextureMirrorY.UpdateValue(value); }
        }

        public bool MixColor
        {
            get { return mMixColor.Value; }
            set { mMixColor.UpdateValue(value); }
        }

        public bool DoubleFaced
        {
            get { return mDoubleFaced.Value; }
            set { mDoubleFaced.UpdateValue(value); }
        }

        public bool LightingEnabled
        {
            get { return mLightingEnabled.Value; }
            set { mLightingEnabled.UpdateValue(value); }
        }

        public int du
        {
            get { return mdu.Value; }
            set { mdu.UpdateValue(value); }
        }
        public int dv
        {
            get { return mdv.Value; }
            set { mdv.UpdateValue(value); }
        }

        /// <summary>
        /// Chains to the constructor without a category and then sets the category, which is not
        /// one of the ResourceItems and so is left alone by Reset.
        /// </summary>
        public MaterialResource(string pName, string pCategoryName, Color pDiffuseColor, Color pSpecularColor, Color pEmissiveColor, float pSpecularPower, float pOpacity, bool pTextureEnabled, string pTextureFullPath, float pTextureScaleX, float pTextureScaleY, float pTextureRotation, bool pTextureMirrorX, bool pTextureMirrorY, bool pMixColor, bool pDoubleFaced, bool pLightingEnabled, int pdu, int pdv)
            : this(pName, pDiffuseColor, pSpecularColor, pEmissiveColor, pSpecularPower, pOpacity, pTextureEnabled, pTextureFullPath, pTextureScaleX, pTextureScaleY, pTextureRotation, pTextureMirrorX, pTextureMirrorY, pMixColor, pDoubleFaced, pLightingEnabled, pdu, pdv)
        {
            mCategoryName = pCategoryName;
        }

        /// <summary>
        /// Every argument becomes the default of its item with no override, so calling Reset
        /// straight away changes nothing; the category stays null.
        /// </summary>
        public MaterialResource(string pName, Color pDiffuseColor, Color pSpecularColor, Color pEmissiveColor, float pSpecularPower, float pOpacity, bool pTextureEnabled, string pTextureFullPath, float pTextureScaleX, float pTextureScaleY, float pTextureRotation, bool pTextureMirrorX, bool pTextureMirrorY, bool pMixColor, bool pDoubleFaced, bool pLightingEnabled, int pdu, int pdv)
        {
            mName = pName;

            mDiffuseColor = new ResourceItem<Color>(pDiffuseColor);
            mSpecularColor = new ResourceItem<Color>(pSpecularColor);
            mEmissiveColor = new ResourceItem<Color>(pEmissiveColor);
            mSpecularPower = new ResourceItem<float>(pSpecularPower);
            mOpacity = new ResourceItem<float>(pOpacity);
            mTextureEnabled = new ResourceItem<bool>(pTextureEnabled);
            mTextureFullPath = new ResourceItem<string>(pTextureFullPath);
            mTextureScaleX = new ResourceItem<float>(pTextureScaleX);
            mTextureScaleY = new ResourceItem<float>(pTextureScaleY);
            mTextureRotation = new ResourceItem<float>(pTextureRotation);
            mTextureMirrorX = new ResourceItem<bool>(pTextureMirrorX);
            mTextureMirrorY = new ResourceItem<bool>(pTextureMirrorY);
            mMixColor = new ResourceItem<bool>(pMixColor);
            mDoubleFaced = new ResourceItem<bool>(pDoubleFaced);
            mLightingEnabled = new ResourceItem<bool>(pLightingEnabled);
            mdu = new ResourceItem<int>(pdu);
            mdv = new ResourceItem<int>(pdv);
        }

        /// <summary>
        /// The category comes from the argument; the CategoryName of pMaterialResource is not
        /// copied.
        /// </summary>
        public MaterialResource(string pName, string pCategoryName, MaterialResource pMaterialResource) : this(pName, pMaterialResource)
        {
            mCategoryName = pCategoryName;
        }

        /// <summary>
        /// Each value read from the source becomes the default of a new item, so Reset on the copy
        /// goes back to the copied values, not to the source's defaults. The diffuse colour is the
        /// stored one (RGB), whatever the texture and MixColor settings.
        /// </summary>
        public MaterialResource(string pName, MaterialResource pMaterialResource)
        {
            // The name comes from pName, so a copy can differ in name from its source.
            // pMaterialResource must not be null, because every setting is read from it.
            mName = pName;

            mDiffuseColor = new ResourceItem<Color>(pMaterialResource.RGB);
            mSpecularColor = new ResourceItem<Color>(pMaterialResource.SpecularColor);
            mEmissiveColor = new ResourceItem<Color>(pMaterialResource.EmissiveColor);
            mSpecularPower = new ResourceItem<float>(pMaterialResource.SpecularPower);
            mOpacity = new ResourceItem<float>(pMaterialResource.Opacity);
            mTextureEnabled = new ResourceItem<bool>(pMaterialResource.TextureEnabled);
            mTextureFullPath = new ResourceItem<string>(pMaterialResource.TextureFullPath);
            mTextureScaleX = new ResourceItem<float>(pMaterialResource.TextureScaleX);
            mTextureScaleY = new ResourceItem<float>(pMaterialResource.TextureScaleY);
            mTextureRotation = new ResourceItem<float>(pMaterialResource.TextureRotation);
            mTextureMirrorX = new ResourceItem<bool>(pMaterialResource.TextureMirrorX);
            mTextureMirrorY = new ResourceItem<bool>(pMaterialResource.TextureMirrorY);
            mMixColor = new ResourceItem<bool>(pMaterialResource.MixColor);
            mDoubleFaced = new ResourceItem<bool>(pMaterialResource.DoubleFaced);
            mLightingEnabled = new ResourceItem<bool>(pMaterialResource.LightingEnabled);
            mdu = new ResourceItem<int>(pMaterialResource.du);
            mdv = new ResourceItem<int>(pMaterialResource.dv);
        }

        /// <summary>Liefert den Namen des Materials.</summary>
        /// <returns>Name des Materials</returns>
        public override string ToString()
        {
            return mName;
        }

        /// <summary>
        /// Clears the override of every item, so each property reads its default again. Defaults,
        /// including those changed by SetDefault*, stay as they are, and Name and CategoryName are
        /// untouched.
        /// </summary>
        internal void Reset()
        {
            mDiffuseColor.ResetValue();
            mSpecularColor.ResetValue();
            mEmissiveColor.ResetValue();
            mSpecularPower.ResetValue();
            mOpacity.ResetValue();
            mTextureEnabled.ResetValue();
            mTextureFullPath.ResetValue();
            mTextureScaleX.ResetValue();
            mTextureScaleY.ResetValue();
            mTextureRotation.ResetValue();
            mTextureMirrorX.ResetValue();
            mTextureMirrorY.ResetValue();
            mMixColor.ResetValue();
            mDoubleFaced.ResetValue();
            mLightingEnabled.ResetValue();
            mdu.ResetValue();
            mdv.ResetValue();
        }

        /// <summary>
        /// The SetDefault* methods change only the fallback. An override set since the last Reset
        /// still wins, and the new default shows only after Reset: SetDefaultOpacity(0.5f) after
        /// Opacity = 1f still reads 1, and reads 0.5 once Reset runs.
        /// </summary>
        public void SetDefaultDiffuseColor(Color pValue)
        {
            mDiffuseColor.SetDefaultValue(pValue);
        }

        public void SetDefaultSpecularColor(Color pValue)
        {
            mSpecularColor.SetDefaultValue(pValue);
        }

        public void SetDefaultEmissiveColor(Color pValue)
        {
            mEmissiveColor.SetDefaultValue(pValue);
        }

        public void SetDefaultSpecularPower(float pValue)
        {
            mSpecularPower.SetDefaultValue(pValue);
        }

        public void SetDefaultOpacity(float pValue)
        {
            mOpacity.SetDefaultValue(pValue);
        }

        public void SetDefaultTextureEnabled(bool pValue)
        {
            mTextureEnabled.SetDefaultValue(pValue);
        }

        public void SetDefaultTextureFullPath(string pValue)
        {
            mTextureFullPath.SetDefaultValue(pValue);
        }

        public void SetDefaultTextureScaleX(float pValue)
        {
            mTextureScaleX.SetDefaultValue(pValue);
        }

        public void SetDefaultTextureScaleY(float pValue)
        {
            mTextureScaleY.SetDefaultValue(pValue);
        }

        public void SetDefaultTextureRotation(float pValue)
        {
            mTextureRotation.SetDefaultValue(pValue);
        }

        public void SetDefaultTextureMirrorX(bool pValue)
        {
            mTextureMirrorX.SetDefaultValue(pValue);
        }

        public void SetDefaultTextureMirrorY(bool pValue)
        {
            mTextureMirrorY.SetDefaultValue(pValue);
        }

        public void SetDefaultMixColor(bool pValue)
        {
            mMixColor.SetDefaultValue(pValue);
        }

        public void SetDefaultDoubleFaced(bool pValue)
        {
            mDoubleFaced.SetDefaultValue(pValue);
        }

        public void SetDefaultLightingEnabled(bool pValue)
        {
            mLightingEnabled.SetDefaultValue(pValue);
        }

        public void SetDefaultdu(int pValue)
        {
            mdu.SetDefaultValue(pValue);
        }
        public void SetDefaultdv(int pValue)
        {
            mdv.SetDefaultValue(pValue);
        }

        /// <summary>
        /// Writes every setting as an attribute of a new element, which CreateElement does not
        /// attach to pDoc; the caller must append it. pCategory picks ID instead of Name for the
        /// name attribute. Values are the current ones, the diffuse colour is the stored one rather
        /// than the white DiffuseColor may return, and the texture path is written whole.
        /// </summary>
        public XmlNode SerializeResource(XmlDocument pDoc, string pNodeName, bool pCategory, string pRoot)
        {
            XmlNode node = pDoc.CreateElement(pNodeName);

            XmlHelper.AddAttribute(node, pCategory ? "ID" : "Name", mName);
            XmlHelper.AddAttribute(node, "RGB", ColorToString(mDiffuseColor.Value));
            XmlHelper.AddAttribute(node, "SpecularColorRGB", ColorToString(mSpecularColor.Value));
            XmlHelper.AddAttribute(node, "EmissiveColorRGB", ColorToString(mEmissiveColor.Value));
            XmlHelper.AddAttribute(node, "SpecularPower", mSpecularPower.Value);
            XmlHelper.AddAttribute(node, "Opacity", mOpacity.Value);
            XmlHelper.AddAttribute(node, "TextureEnabled", mTextureEnabled.Value);
            XmlHelper.AddAttribute(node, "TexImage", mTextureFullPath.Value);
            XmlHelper.AddAttribute(node, "TexScaleX", mTextureScaleX.Value);
            XmlHelper.AddAttribute(node, "TexScaleY", mTextureScaleY.Value);
            XmlHelper.AddAttribute(node, "TexRot", mTextureRotation.Value);
            XmlHelper.AddAttribute(node, "TexMirX", mTextureMirrorX.Value);
            XmlHelper.AddAttribute(node, "TexMirY", mTextureMirrorY.Value);
            XmlHelper.AddAttribute(node, "MixColor", mMixColor.Value);
            XmlHelper.AddAttribute(node, "DoubleFaced", mDoubleFaced.Value);
            XmlHelper.AddAttribute(node, "LightingEnabled", mLightingEnabled.Value);
            XmlHelper.AddAttribute(node, "du", mdu.Value);
            XmlHelper.AddAttribute(node, "dv", mdv.Value);

            return node;
        }

        /// <summary>
        /// Settings equal to those of pUpperLevelRes, which must not be null, are left out. An
        /// element that matches its upper level in every setting therefore carries only its name
        /// attribute and, for a non-category element, Category.
        /// </summary>
        public XmlNode SerializeResource(MaterialResource pUpperLevelRes, XmlDocument pDoc, string pNodeName, bool pCategory, string pRoot)
        {
            XmlNode node = pDoc.CreateElement(pNodeName);

            XmlHelper.AddAttribute(node, pCategory ? "ID" : "Name", mName);
            // A non-category element names its upper level in Category; a category element
            // (pCategory true) gets ID and no Category.
            if (pCategory == false)
                XmlHelper.AddAttribute(node, "Category", pUpperLevelRes.Name);

            // The other object's fields are read directly, so the stored diffuse colour is
            // compared, not a substituted white. Color's != also compares whether a colour is a
            // named one, so Color.Red against Color.FromArgb(255, 0, 0) counts as different and is
            // written, as is a colour that differs only in alpha.
            if (mDiffuseColor.Value != pUpperLevelRes.mDiffuseColor.Value)
                XmlHelper.AddAttribute(node, "RGB", ColorToString(mDiffuseColor.Value));

            if (mSpecularColor.Value != pUpperLevelRes.mSpecularColor.Value)
                XmlHelper.AddAttribute(node, "SpecularColorRGB", ColorToString(mSpecularColor.Value));

            if (mEmissiveColor.Value != pUpperLevelRes.mEmissiveColor.Value)
                XmlHelper.AddAttribute(node, "EmissiveColorRGB", ColorToString(mEmissiveColor.Value));

            // Floats are compared exactly, so any difference, however small, writes the attribute.
            if (mSpecularPower.Value != pUpperLevelRes.mSpecularPower.Value)
                XmlHelper.AddAttribute(node, "SpecularPower", mSpecularPower.Value);

            if (mOpacity.Value != pUpperLevelRes.mOpacity.Value)
                XmlHelper.AddAttribute(node, "Opacity", mOpacity.Value);

            if (mTextureEnabled.Value != pUpperLevelRes.mTextureEnabled.Value)
                XmlHelper.AddAttribute(node, "TextureEnabled", mTextureEnabled.Value);

            if (mTextureFullPath.Value != pUpperLevelRes.mTextureFullPath.Value)
            {
                // A null path becomes an empty string before the prefix check. The comparison
                // above treats null and "" as different, so a null path against an upper level's
                // "" still writes TexImage="".
                string tmpTextureFileName = mTextureFullPath.Value ?? "";
                // A path under the root is written relative to it: root "C:\Data\Mat" and path
                // "C:\Data\Mat\Tex\wood.png" give "Tex\wood.png". Any other path is written whole,
                // and loading's Path.Combine keeps it as it is.
                string tmpRootPrefix = pRoot.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;

                // The prefix always ends in exactly one separator, so roots with and without a
                // trailing separator give the same result. Root "C:\Data\Mat" does not match
                // "C:\Data\Material\x.png". Matching is ordinal and case-sensitive, so
                // "c:\data\mat\x.png" is written whole. pRoot must not be null, since TrimEnd is
                // called on it.
                if (tmpTextureFileName.StartsWith(tmpRootPrefix, StringComparison.Ordinal))
                    tmpTextureFileName = tmpTextureFileName.Substring(tmpRootPrefix.Length);

                XmlHelper.AddAttribute(node, "TexImage", tmpTextureFileName);
            }

            if (mTextureScaleX.Value != pUpperLevelRes.mTextureScaleX.Value)
                XmlHelper.AddAttribute(node, "TexScaleX", mTextureScaleX.Value);

            if (mTextureScaleY.Value != pUpperLevelRes.mTextureScaleY.Value)
                XmlHelper.AddAttribute(node, "TexScaleY", mTextureScaleY.Value);

            if (mTextureRotation.Value != pUpperLevelRes.mTextureRotation.Value)
                XmlHelper.AddAttribute(node, "TexRot", mTextureRotation.Value);

            if (mTextureMirrorX.Value != pUpperLevelRes.mTextureMirrorX.Value)
                XmlHelper.AddAttribute(node, "TexMirX", mTextureMirrorX.Value);

            if (mTextureMirrorY.Value != pUpperLevelRes.mTextureMirrorY.Value)
                XmlHelper.AddAttribute(node, "TexMirY", mTextureMirrorY.Value);

            if (mMixColor.Value != pUpperLevelRes.mMixColor.Value)
                XmlHelper.AddAttribute(node, "MixColor", mMixColor.Value);

            if (mDoubleFaced.Value != pUpperLevelRes.mDoubleFaced.Value)
                XmlHelper.AddAttribute(node, "DoubleFaced", mDoubleFaced.Value);

            if (mLightingEnabled.Value != pUpperLevelRes.mLightingEnabled.Value)
                XmlHelper.AddAttribute(node, "LightingEnabled", mLightingEnabled.Value);

            if (mdu.Value != pUpperLevelRes.mdu.Value)
                XmlHelper.AddAttribute(node, "du", mdu.Value);
            if (mdv.Value != pUpperLevelRes.mdv.Value)
                XmlHelper.AddAttribute(node, "dv", mdv.Value);

            return node;
        }

        /// <summary>Wandelt eine Color in einen String um.</summary>
        /// <param name="pColor">Color, die umgewandelt werden soll.</param>
        /// <returns>String, den die Color repräsentiert.</returns>
        static string ColorToString(Color pColor)
        {
            // Joins the decimal R, G and B bytes with commas, so (255,128,0) becomes "255,128,0";
            // alpha and any colour name are dropped.
            return pColor.R.ToString() + "," + pColor.G.ToString() + "," + pColor.B.ToString();
        }
    }
}
