/*
 * Holds the render settings of one material as plain get/set properties, with defaults set by the
 * constructor and a value equality that covers only the appearance settings. The constructor fills
 * Title from the string table through LookupResource and sets neutral numeric defaults. Equals and
 * GetHashCode are both built from the same twelve values: title, the three color channels,
 * glossiness, reflectance, category, the two UV scales, the two UV offsets and bump strength.
 */
using System;

using Autodesk.Revit.DB;

namespace MaterialModel
{
    /// <summary>
    /// Material parameter object
    /// </summary>
    class RenderMaterial : IEquatable<RenderMaterial>
    {
        #region Member variables
        private string name;

        private string title;

        private Autodesk.Revit.DB.Color displayColor;

        /// <summary>
        /// Glossiness and reflectance start at 0, and their setters do no range check, so any
        /// double is stored as given.
        /// </summary>
        private double glossiness;

        private double reflectance;

        private string category;

        private String diffuseMapPath;

        /// <summary>
        /// Raw image bytes are kept beside imagePath, but the class never relates the two or reads
        /// either one itself.
        /// </summary>
        private byte[] imageData;

        private String imagePath;

        private double uvScaleX;

        private double uvScaleY;

        private double uvOffsetX;

        private double uvOffsetY;

        private double bumpStrength;

        private string[] tags;

        private int sortIndex;

        #endregion Member variables

        /// <summary>
        /// Material name
        /// </summary>
        public string Name
        {
            get
            {
                return this.name;
            }
            set
            {
                this.name = value;
            }
        }

        /// <summary>
        /// Material title
        /// </summary>
        public string Title
        {
            get
            {
                return this.title;
            }
            set
            {
                this.title = value;
            }
        }

        /// <summary>
        /// Display color
        /// </summary>
        public Autodesk.Revit.DB.Color DisplayColor
        {
            get
            {
                return this.displayColor;
            }
            set
            {
                this.displayColor = value;
            }
        }

        /// <summary>
        /// Glossiness
        /// </summary>
        public double Glossiness
        {
            get
            {
                return this.glossiness;
            }
            set
            {
                this.glossiness = value;
            }
        }

        /// <summary>
        /// Reflectance
        /// </summary>
        public double Reflectance
        {
            get
            {
                return this.reflectance;
            }
            set
            {
                this.reflectance = value;
            }
        }

        /// <summary>
        /// Category
        /// </summary>
        public string Category
        {
            get
            {
                return this.category;
            }
            set
            {
                this.category = value;
            }
        }

        /// <summary>
        /// Diffuse texture path
        /// </summary>
        public string DiffuseMapPath
        {
            get
            {
                return this.diffuseMapPath;
            }
            set
            {
                this.diffuseMapPath = value;
            }
        }

        /// <summary>
        /// Binary image
        /// </summary>
        public byte[] ImageData
        {
            get
            {
                // Returns the stored array itself, not a copy, so changing its elements changes
                // this material's image data.
                return this.imageData;
            }
            set
            {
                this.imageData = value;
            }
        }

        /// <summary>
        /// Image path
        /// </summary>
        public string ImagePath
        {
            get
            {
                return this.imagePath;
            }
            set
            {
                this.imagePath = value;
            }
        }

        /// <summary>
        /// Horizontal texture scale
        /// </summary>
        public double UvScaleX
        {
            get
            {
                return this.uvScaleX;
            }
            set
            {
                this.uvScaleX = value;
            }
        }

        /// <summary>
        /// Vertical texture scale
        /// </summary>
        public double UvScaleY
        {
            get
            {
                return this.uvScaleY;
            }
            set
            {
                this.uvScaleY = value;
            }
        }

        /// <summary>
        /// Horizontal texture offset
        /// </summary>
        public double UvOffsetX
        {
            get
            {
                return this.uvOffsetX;
            }
            set
            {
                this.uvOffsetX = value;
            }
        }

        /// <summary>
        /// Vertical texture offset
        /// </summary>
        public double UvOffsetY
        {
            get
            {
                return this.uvOffsetY;
            }
            set
            {
                this.uvOffsetY = value;
            }
        }

        /// <summary>
        /// Bump strength
        /// </summary>
        public double BumpStrength
        {
            get
            {
                return this.bumpStrength;
            }
            set
            {
                this.bumpStrength = value;
            }
        }

        /// <summary>
        /// Tags
        /// </summary>
        public string[] Tags
        {
            get
            {
                // The stored array is returned as is, so editing an element edits this material's
                // tags.
                return this.tags;
            }
            set
            {
                this.tags = value;
            }
        }

        /// <summary>
        /// Sort index
        /// </summary>
        public int SortIndex
        {
            get
            {
                return this.sortIndex;
            }
            set
            {
                this.sortIndex = value;
            }
        }

        /// <summary>
        /// Default constructor
        /// </summary>
        public RenderMaterial()
        {
            // The title comes from the string table through LookupResource, and the cast throws
            // InvalidCastException if the entry is not a string.
            this.Title = (string)LookupResource(1940);
            // Red, green and blue are all 150, which gives a mid gray.
            this.DisplayColor = new Color(150, 150, 150);
            this.Glossiness = 0;
            this.Reflectance = 0;
            // Category starts as an empty string rather than null, so GetHashCode, which calls
            // Category.GetHashCode, can run on a freshly built instance.
            this.Category = "";
            // Scales of 1 and offsets of 0 leave texture coordinates unchanged; Name, both paths,
            // ImageData and Tags stay null, and SortIndex stays 0.
            this.UvScaleX = 1;
            this.UvScaleY = 1;
            this.UvOffsetX = 0;
            this.UvOffsetY = 0;
            this.BumpStrength = 0;
        }

        /// <summary>
        /// Equality compares the values that the hash code is made of. Name, texture paths, image
        /// data, tags and sort index never take part.
        /// </summary>
        public bool Equals(RenderMaterial other)
        {
            // A null argument gives false rather than an error, so callers need no null guard.
            if (other == null)
                return false;
            // Doubles are compared with ==, so values that differ only by rounding, such as 0.1 +
            // 0.2 and 0.3, are unequal; color is compared channel by channel, so two distinct
            // Color objects with the same red, green and blue match.
            return this.Title == other.Title &&
                    this.DisplayColor.Red == other.DisplayColor.Red &&
                    this.DisplayColor.Green == other.DisplayColor.Green &&
                    this.DisplayColor.Blue == other.DisplayColor.Blue &&
                    this.Glossiness == other.Glossiness &&
                    this.Reflectance == other.Reflectance &&
                    this.Category == other.Category &&
                    this.UvScaleX == other.UvScaleX &&
                    this.UvScaleY == other.UvScaleY &&
                    this.UvOffsetX == other.UvOffsetX &&
                    this.UvOffsetY == other.UvOffsetY &&
                    this.BumpStrength == other.BumpStrength;
        }

        /// <summary>
        /// XOR combining makes equal hashes cancel in pairs. For the default gray 150, 150, 150,
        /// Red and Green cancel and only Blue's hash remains from the color. The default UvScaleX
        /// and UvScaleY of 1 and 1 cancel the same way.
        /// </summary>
        public override int GetHashCode()
        {
            return this.Title.GetHashCode() ^
                    this.DisplayColor.Red.GetHashCode() ^
                    this.DisplayColor.Green.GetHashCode() ^
                    this.DisplayColor.Blue.GetHashCode() ^
                    this.Glossiness.GetHashCode() ^
                    this.Reflectance.GetHashCode() ^
                    this.Category.GetHashCode() ^
                    this.UvScaleX.GetHashCode() ^
                    this.UvScaleY.GetHashCode() ^
                    this.UvOffsetX.GetHashCode() ^
                    this.UvOffsetY.GetHashCode() ^
                    this.BumpStrength.GetHashCode();
        }

        /// <summary>
        /// Returns the string-table entry for id as an object; callers cast it to the type they
        /// expect, as the constructor does with string.
        /// </summary>
        private static object LookupResource(int id)
        {
            return Resources.StringTable.Lflo7wUq6q(id);
        }
    }
}
