/*
 * Entity for a file attached to a complaint, holding its name, type and a URL of up to 500
 * characters. It is tied to a complaint only by the complaintID value, since no relationship is
 * configured for it.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace PQComplaintBL.DBModels;

[Table("Documents", Schema = "PQ_ComplaintMgmt")]
public class Document
{
    [Key]
    public int ID { get; set; }

    [Required]
    public int complaintID { get; set; }

    [Required]
    [StringLength(50)]
    public string name { get; set; }

    [Required]
    [StringLength(20)]
    public string type { get; set; }

    [Required]
    [StringLength(500)]
    public string url { get; set; }
}
