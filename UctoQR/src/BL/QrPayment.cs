namespace UctoQR.BL

{
    /// <summary>
    /// Třída uchovávající informace k vygenerování QR platby
    /// </summary>
   public class QrPayment
    {
        /// <summary>
        /// The class declares no members, so instances carry no data.
        /// </summary>
        public QrPayment()
        { 
        }
    }

   
}
