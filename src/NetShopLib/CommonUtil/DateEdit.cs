using System;

namespace CommonUtil
{
    /// <summary>
    /// The date calculator of the batch edit (on-sale dates).
    /// </summary>
    public class DateEdit
    {
        private readonly DateTime date;
        private readonly string opeSign;
        private readonly int opeRand;

        public DateEdit(DateTime date, string opeSign, int opeRand)
        {
            this.date = date;
            this.opeSign = opeSign;
            this.opeRand = opeRand;
        }

        /// <summary>
        /// The date ("yyyy-MM-dd") the operand's number of days later ("+") or earlier ("-"); any
        /// other sign leaves it.
        /// </summary>
        public string Edit()
        {
            DateTime result = date;
            if (opeSign == "+") result = date.AddDays(opeRand);
            else if (opeSign == "-") result = date.AddDays(-opeRand);
            return result.ToString("yyyy-MM-dd");
        }
    }
}
