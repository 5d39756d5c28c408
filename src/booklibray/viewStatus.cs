/*
 * ShowBooks chooses the query for the document list from this value.
 */
namespace booklibray
{
    /// <summary>
    /// 文档列表当前显示的内容：所选目录的文档、收藏的文档、重要的文档或搜索结果
    /// </summary>
    public enum viewStatus
    {
        node,
        favorite,
        important,
        search
    }
}
