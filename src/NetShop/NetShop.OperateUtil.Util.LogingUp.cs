// ProductBaseController names the namespace NetShop.OperateUtil.Util.LogingUp in a using line but
// uses none of its types (its FileDownloader is the one in MakeZip.cs); declaring it here lets that
// line compile. (An empty namespace is not kept in a compiled library, so the declaration stands in
// this project.)
namespace NetShop.OperateUtil.Util.LogingUp
{
}
