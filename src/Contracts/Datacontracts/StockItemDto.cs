namespace VELTARIX.OPEN.Contracts.Datacontracts
{
    /// <summary>
    /// One stock item of a record, indexed as its text.
    /// </summary>
    public class StockItemDto
    {
        private readonly string _stockItem;

        public StockItemDto(string stockItem)
        {
            _stockItem = stockItem;
        }

        public override string ToString()
        {
            return _stockItem;
        }
    }
}
