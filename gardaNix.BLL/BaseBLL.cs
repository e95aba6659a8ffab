/*
 * Empty abstract base that the business-layer fetcher classes derive from.
 */
namespace gardaNix.BLL
{
    public abstract class BaseBLL
    {
        protected BaseBLL() { }
    }
}
