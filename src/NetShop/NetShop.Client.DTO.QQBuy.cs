// ImportPellevoBkInfoController names the namespace NetShop.Client.DTO.QQBuy in a using line but uses
// none of its types (the QQ buy DTOs of issue 8); declaring it here lets that line compile. (An empty
// namespace is not kept in a compiled library, so the declaration stands in this project.)
namespace NetShop.Client.DTO.QQBuy
{
}
