// Stand-in for the m.Http web server's request type, which no registry serves.
// ModuleShared only names it as a parameter type (Authentication/AuthTypes.cs) and calls none of its members,
// so it declares none.
namespace m.Http
{
    public interface IHttpRequest
    {
    }
}
