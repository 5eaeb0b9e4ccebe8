/*
 * Entity for one row of PQ_ComplaintMgmt.Complaints. Required and StringLength set the non-null
 * columns and the length limits. The int key follows EF's convention of being generated on insert.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace PQComplaintBL.DBModels;

[Table("Complaints", Schema = "PQ_ComplaintMgmt")]
public class Complaint
{
    [Key]
    public int complaintID { get; set; }


    [Required]
    [StringLength(20)]
    public string requestType { get; set; }

    [Required]
    public int categoryID { get; set; }

    [Required]
    public int subcategoryID { get; set; }

    [Required]
    [StringLength(50)]
    public string accountNumber { get; set; }

    [Required]
    [StringLength(50)]
    public string callbackNumber { get; set; }

    [StringLength(100)]
    public string? stakeholderDetail { get; set; }

    /// <summary>
    /// With no StringLength, the model sets no length limit on description.
    /// </summary>
    public string? description { get; set; }

    [StringLength(50)]
    public string? caseID { get; set; }

    [StringLength(20)]
    public string? cnic { get; set; }

    [Required]
    [StringLength(50)]
    public string appUserID { get; set; }

    [Required]
    [StringLength(50)]
    public string userID { get; set; }

    [Required]
    public DateTime createdDate { get; set; }

    public DateTime? modifiedDate { get; set; }

    [StringLength(5)]
    public string? statusCode { get; set; }

    /// <summary>
    /// This attribute and the fluent setup in PQComplaintDbContext describe the same link. Because
    /// statusCode is nullable, a complaint may have no status, and this navigation is then null.
    /// </summary>
    [ForeignKey("statusCode")]
    public virtual ComplaintStatus? ComplaintStatus { get; set; }
}
