/*
 * Holds a QR record made of its ids, type text and name, together with a Success flag and an
 * ErrorMessage, so one object carries either the data or a message about the failure.
 */
namespace EvveLin.Models
{
    public class QRType
    {
        public int Id { get; set; }
        public string QrId { get; set; }
        public string QrType { get; set; }
        public string Name { get; set; }
        public bool Success { get; set; }
        public string ErrorMessage { get; set; }

        public QRType(int id, string qrId, string qrType, string name, bool success, string errormessage)
        {
            this.Id = id;
            this.QrId = qrId;
            this.QrType = qrType;
            this.Name = name;
            this.Success = success;
            this.ErrorMessage = errormessage;
        }
    }
}
