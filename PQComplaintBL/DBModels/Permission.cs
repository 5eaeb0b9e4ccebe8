/*
 * Entity for one row of PQ_Config.PERMISSION. Each Column attribute repeats its property name, so
 * the upper-case names are the real column names. RolePermission rows point to a permission
 * through PERMISSION_ID.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace PQComplaintBL.DBModels
{
    [Table("PERMISSION", Schema = "PQ_Config")]
    public class Permission
    {
        /// <summary>
        /// String primary key. EF generates no value for string keys, so callers must supply it.
        /// </summary>
        [Key]
        [Column("PERMISSION_ID")]
        public string PERMISSION_ID { get; set; }

        [Column("NAME")]
        public string? NAME { get; set; }

        /// <summary>
        /// Plain text with no relationship configured, so EF neither checks nor loads any parent
        /// row from it.
        /// </summary>
        [Column("PARENT_ID")]
        public string? PARENT_ID { get; set; }

        [Column("DESCRIPTION")]
        public string? DESCRIPTION { get; set; }

        [Column("DISPLAY_NAME")]
        public string? DISPLAY_NAME { get; set; }

        [Column("URL")]
        public string? URL { get; set; }

        [Column("HEADING")]
        public string? HEADING { get; set; }

        [Column("TOOLTIP")]
        public string? TOOLTIP { get; set; }

        [Column("TYPE")]
        public string? TYPE { get; set; }

        /// <summary>
        /// These flags are nullable ints, so a NULL column reads as null rather than 0, and a
        /// filter such as IS_ACTIVE == 1 skips rows where the value is null.
        /// </summary>
        [Column("IS_ACTIVE")]
        public int? IS_ACTIVE { get; set; }

        [Column("IS_DELETED")]
        public int? IS_DELETED { get; set; }

        [Column("SORT_ORDER")]
        public int? SORT_ORDER { get; set; }

        [Column("IS_DUAL_AUTHENTICATION")]
        public int? IS_DUAL_AUTHENTICATION { get; set; }

        [Column("PERMISSION_LEVEL")]
        public int? PERMISSION_LEVEL { get; set; }

        [Column("ICON_PATH")]
        public string? ICON_PATH { get; set; }

        /// <summary>
        /// Unlike the other flags, IS_DEFAULT is a string, so it must be compared with text values
        /// rather than numbers.
        /// </summary>
        [Column("IS_DEFAULT")]
        public string? IS_DEFAULT { get; set; }

        [Column("IS_MKCHK_AVAILABLE")]
        public int? IS_MKCHK_AVAILABLE { get; set; }

        [Column("IS_MKCHK_ENABLED")]
        public int? IS_MKCHK_ENABLED { get; set; }
        [Column("MASTERPORTAL_PERMISSION")]
        public int? MASTERPORTAL_PERMISSION { get; set; }
        [Column("PORTAL_DEFAULT")]
        public int? PORTAL_DEFAULT { get; set; }
    }
}
