// Stand-in for the DeltaDNA SDK's DeltaDNA.Product and DeltaDNA.Transaction: they hold what they are given.
namespace DeltaDNA
{
    public class Product
    {
        public string RealCurrencyType { get; private set; }
        public int RealCurrencyAmount { get; private set; }

        /// <summary>The amount in the currency's minor units (two decimals assumed).</summary>
        public static int ConvertCurrency(string code, decimal value)
        {
            // The code is ignored, so every currency is scaled by 100; the SDK takes the number of
            // minor units from the ISO 4217 code.
            return (int)decimal.Round(value * 100m);
        }

        public Product SetRealCurrency(string type, int amount)
        {
            RealCurrencyType = type;
            RealCurrencyAmount = amount;
            return this;
        }
    }

    public class Transaction
    {
        readonly string name;
        readonly string type;
        readonly Product productsSpent;
        string productId;
        string receipt;
        string receiptSignature;
        string server;
        string transactionId;

        public Transaction(string name, string type, Product productsReceived, Product productsSpent)
        {
            // productsReceived is dropped in this stub; the SDK's Transaction records it along
            // with the spent product.
            this.name = name;
            this.type = type;
            this.productsSpent = productsSpent;
        }

        public Transaction SetProductId(string productId)
        {
            this.productId = productId;
            return this;
        }

        public Transaction SetReceipt(string receipt)
        {
            this.receipt = receipt;
            return this;
        }

        public Transaction SetReceiptSignature(string receiptSignature)
        {
            this.receiptSignature = receiptSignature;
            return this;
        }

        public Transaction SetServer(string server)
        {
            this.server = server;
            return this;
        }

        public Transaction SetTransactionId(string transactionId)
        {
            this.transactionId = transactionId;
            return this;
        }

        public override string ToString()
        {
            return name + " " + type + " " + productId + " " + productsSpent?.RealCurrencyAmount + " " + productsSpent?.RealCurrencyType + " on " + server;
        }
    }
}
