/*
 * Holds a render material made of four VMColor values, a texture path, raw texture image bytes
 * with their type string, and a name. Equality is logical rather than by reference. It checks the
 * diffuse, ambient and emissive colors channel by channel and then the texture path, so separately
 * built instances can compare equal. Every instance hashes to the same value.
 */
namespace VMModelContainer
{
    using System;

    public class VMMaterial : IEquatable<VMMaterial>
    {
        private string path;
        private string name;
        private VMColor diffuseColor;
        /// <summary>
        /// Specular color is stored and exposed but takes no part in Equals.
        /// </summary>
        private VMColor specularColor;
        private VMColor ambientColor;
        private VMColor emissiveColor;
        /// <summary>
        /// Texture bytes, like name and texture type, are not compared in Equals; only TexturePath
        /// stands for the texture there.
        /// </summary>
        private byte[] texture;
        private string textureType;

        public string TextureImageType
        {
            get { return this.textureType; }
            set { this.textureType = value; }
        }

        public byte[] TextureImageArr
        {
            get { return this.texture; }
            set { this.texture = value; }
        }

        public string Name
        {
            get { return this.name; }
            set { this.name = value; }
        }

        public string TexturePath
        {
            get { return this.path; }
            set { this.path = value; }
        }

        /// <summary>
        /// Colors start as new VMColor instances and strings as empty, so a freshly built instance
        /// holds no null color or string.
        /// </summary>
        public VMMaterial()
        {
            diffuseColor = new VMColor();
            ambientColor = new VMColor();
            specularColor = new VMColor();
            emissiveColor = new VMColor();
            textureType = "";
            name = "";
            path = "";
        }
        /// <summary>
        /// Color arguments are stored as passed, so a null argument leaves that color null, and
        /// Equals then treats it as matching any color.
        /// </summary>
        public VMMaterial(VMColor diffuseColor, VMColor ambientColor, VMColor specularColor, VMColor emissiveColor)
        {
            textureType = "";
            name = "";
            path = "";

            this.diffuseColor = diffuseColor;
            this.ambientColor = ambientColor;
            this.specularColor = specularColor;
            this.emissiveColor = emissiveColor;
        }
        public VMColor DiffuseColor
        {
            get { return this.diffuseColor; }
            set { this.diffuseColor = value; }
        }

        public VMColor AmbientColor
        {
            get { return this.ambientColor; }
            set { this.ambientColor = value; }
        }
        public VMColor SpecularColor
        {
            get { return this.specularColor; }
            set { this.specularColor = value; }
        }

        public VMColor EmissiveColor
        {
            get { return this.emissiveColor; }
            set { this.emissiveColor = value; }
        }

        /// <summary>
        /// Overloaded Equals function for comparing VMMaterial
        /// </summary>
        /// <param name="obj">The VMMAterial being compared with the current instance</param>
        /// <returns>True if the objects are logically equal, false otherwise</returns>
        public bool Equals(VMMaterial obj)
        {
            if (obj == null)
            {
                return false;
            }

            // Each flag starts true, so a color that is null on either side counts as a match;
            // e.g. a null diffuse color here against red in obj leaves diffFlag true.
            bool ambFlag = true;
            bool empFlag = true;
            bool diffFlag = true;

            // Compare diffuse color
            if (this.diffuseColor != null && obj.diffuseColor != null)
            {
                diffFlag = (this.diffuseColor.Red == obj.diffuseColor.Red) && (this.diffuseColor.Green == obj.diffuseColor.Green) && (diffuseColor.Blue == obj.diffuseColor.Blue) && (diffuseColor.Alpha == obj.diffuseColor.Alpha);
            }

            // Compare ambient color
            if (this.ambientColor != null && obj.ambientColor != null)
            {
                ambFlag = (ambientColor.Red == obj.ambientColor.Red) && (ambientColor.Green == obj.ambientColor.Green) && (ambientColor.Blue == obj.ambientColor.Blue) && (ambientColor.Alpha == obj.ambientColor.Alpha);
            }

            // Compare Emp Color
            if (this.emissiveColor != null && obj.emissiveColor != null)
            {
                empFlag = (emissiveColor.Red == obj.emissiveColor.Red) && (emissiveColor.Green == obj.emissiveColor.Green) && (emissiveColor.Blue == obj.emissiveColor.Blue) && (emissiveColor.Alpha == obj.emissiveColor.Alpha);
            }

            // Any single color mismatch ends the comparison before the texture path is checked.
            if (!(ambFlag && diffFlag && empFlag))
            {
                return false;
            }

            // String equality compares by value, so two empty paths from the constructors compare
            // equal.
            return obj.TexturePath == this.TexturePath;
        }

        public override int GetHashCode()
        {
            // A constant hash gives equal materials equal hashes whatever Equals ignores, though
            // hash-based collections then place every material in one bucket.
            return 0;
        }

    }
}
