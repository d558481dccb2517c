/*
 * Thin pass-through to ChangeNameService, with no view and no exception handling. It saves a
 * product's new name, passing the entity by reference so the service can replace it, and checks a
 * name.
 */
using NetShopClientService;
using DataUtil;

namespace NetShopClientPresenter
{
    public class ChangeNamePresenter
    {
        ChangeNameService service = new ChangeNameService();

        public bool SaveProductName(string id, string prd_id, string prd_name, ref Entity ent)
        {
            return service.SaveProductName(id, prd_id, prd_name, ref ent);
        }
        public int CheckName(string prd_id , string prd_name)
        {
            return service.CheckName(prd_id, prd_name);
        }
    }
}
