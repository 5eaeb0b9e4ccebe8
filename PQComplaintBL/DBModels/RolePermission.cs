/*
 * Join row linking a role ID to a permission ID in PQ_Config.ROLE_PERMISSION. Its key is the pair,
 * set in PQComplaintDbContext, so a role can hold a given permission only once.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace PQComplaintBL.DBModels
{
    [Table("ROLE_PERMISSION", Schema = "PQ_Config")]
    public class RolePermission
    {
        [Column("PERMISSION_ID")]
        public string PERMISSION_ID { get; set; }

        [Column("ROLE_ID")]
        public string ROLE_ID { get; set; }

        [Column("CHANGED_BY")]
        public string? CHANGED_BY { get; set; }

        [Column("IS_CHECKER")]
        public int? IS_CHECKER { get; set; }

        [Column("IS_READONLY")]
        public int? IS_READONLY { get; set; }
    }
}
