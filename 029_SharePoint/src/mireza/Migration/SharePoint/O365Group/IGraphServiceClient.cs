/*
 * Non-generic counterpart whose settable Execute task yields no result value.
 */
using System.Threading.Tasks;

namespace mireza.Migration.SharePoint.O365Group
{
    public interface IGraphServiceClient : IGraphServiceClientBase
    {
        Task Execute { get; set; }
    }
}
