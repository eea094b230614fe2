namespace BLEExample.Models
{
    /// <summary>
    /// Body of every server reply.
    /// </summary>
    public class DataModel
    {
        public bool Error { get; set; }
        public string Message { get; set; }
        public object Data { get; set; }
    }
}
