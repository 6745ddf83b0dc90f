// Stand-in for the maker's Brimerix.Factory library: the factory interface the program resolves
// its components through.
namespace Brimerix.Factory
{
    public interface IClassFactory
    {
        T Resolve<T>(string key);
        T Resolve<T>();
    }
}
