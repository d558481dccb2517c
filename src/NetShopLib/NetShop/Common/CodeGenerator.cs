/*
 * Gives out the next number of a kind for today: one transaction reads or creates the kind's
 * counter row for the day in sys_codeRule, bumps it, and builds the number from prefix, day and
 * counter.
 */
using System;
using DataUtil;

namespace NetShop.Common
{
    /// <summary>
    /// Gives out numbers: a prefix of the kind, the day and the count of that kind on that day
    /// (kept in sys_codeRule), e.g. FH202405010001.
    /// </summary>
    public static class CodeGenerator
    {
        public static string GetNextCode(CodeRuleEnum rule)
        {
            string day = DateTime.Now.ToString("yyyyMMdd");
            int no;
            IDbHelper helper = DbHelperFactory.GetDbHelper();
            helper.BeginTransaction();
            try
            {
                // No row means this is the day's first number of the kind.
                Entity e = new Entity("sys_codeRule", helper).GetFirstByWhere("ruleType={0} and codeDate={1}", (int)rule, day);
                if (e == null)
                {
                    no = 1;
                    e = new Entity("sys_codeRule", helper);
                    e["ruleType"] = (int)rule;
                    e["codeDate"] = day;
                    e["lastNo"] = no;
                    e.Insert();
                }
                else
                {
                    no = e.GetInt("lastNo") + 1;
                    e["lastNo"] = no;
                    e.UpdateByKey();
                }
                helper.Commit();
            }
            catch
            {
                // On a failure the counter keeps its old value and the error goes on.
                helper.Rollback();
                throw;
            }
            // Only DeliveryPrintNo gets "FH". The counter is padded to four digits, so 12 gives
            // "0012", and from 10000 on it is longer.
            return (rule == CodeRuleEnum.DeliveryPrintNo ? "FH" : "") + day + no.ToString("0000");
        }
    }
}
