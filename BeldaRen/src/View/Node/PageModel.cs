/*
 * Plain data holder pairing a page name string with an integer ID.
 */
namespace BeldaRen.View.Node
{
    public class PageModel
    {
        public string PageName { get; set; }
        public int PageID { get; set; }

        public PageModel()
        {}
    }
}
