/*
 * Describes a template with a name, flags, a description and a permission set that starts as a
 * new, empty CoPermissions.
 */
namespace DG.EA.BL
{
    using System.Runtime.InteropServices;
    using DG.DB;
    using DG.DB.Utils;
    using DG.Environment;    

    [ProgId("CoTemplate_NET.CoTemplate")]
    public class CoTemplate  : DG.Utils.ICoCollectable
    {
        public string TemplateName { get; set; } = string.Empty;
        public bool UserDefined { get; set; } = false;
        public bool Active { get; set;} = false;
        public string Description { get; set; } = string.Empty;
        public CoPermissions Permissions { get; set; } = new CoPermissions();

        #region "Constructors"
        public CoTemplate()
        {
            
        }
        #endregion

        #region "Creation Methods"
        
        /// <summary>
        /// Returns a new permission that is not added to Permissions.
        /// </summary>
        public CoPermission CreatePermission() 
        { 
            return new CoPermission();
        }
        #endregion
    }
}
