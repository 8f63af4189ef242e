/*
 * Graph client variant whose settable Execute task yields a result of type T.
 */
using System.Threading.Tasks;

namespace mireza.Migration.SharePoint.O365Group
{
    public interface IGraphServiceClient<T>: IGraphServiceClientBase
    {
        Task<T> Execute { get; set; }
    }
}
