using System.Globalization;

namespace CommonUtil
{
    /// <summary>
    /// The price calculator of the batch edit: works an operation out on a price.
    /// </summary>
    public class PriceEdit
    {
        private readonly decimal currentPrice;
        private readonly string opeSign;
        private readonly decimal opeRand;

        public PriceEdit(decimal currentPrice, string opeSign, decimal opeRand)
        {
            this.currentPrice = currentPrice;
            this.opeSign = opeSign;
            this.opeRand = opeRand;
        }

        /// <summary>
        /// The new price with two decimals: "+" adds the operand, "-" takes it off, "*" multiplies
        /// by it, "/" divides by it (not by 0) and "=" sets it; any other sign, or a division by 0,
        /// leaves the price as it is. For example 12.50 "*" 1.1 gives "13.75".
        /// </summary>
        public string Edit()
        {
            decimal price = currentPrice;
            switch (opeSign)
            {
                case "+": price = currentPrice + opeRand; break;
                case "-": price = currentPrice - opeRand; break;
                case "*": price = currentPrice * opeRand; break;
                case "/": if (opeRand != 0) price = currentPrice / opeRand; break;
                case "=": price = opeRand; break;
            }
            return decimal.Round(price, 2, System.MidpointRounding.AwayFromZero).ToString("0.00", CultureInfo.InvariantCulture);
        }
    }
}
