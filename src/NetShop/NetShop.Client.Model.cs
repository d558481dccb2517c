// Taobao5CsvWriteController names the namespace NetShop.Client.Model in a using line but uses none of
// its types; declaring it here lets that line compile. (An empty namespace is not kept in a compiled
// library, so the declaration stands in this project.)
namespace NetShop.Client.Model
{
}
