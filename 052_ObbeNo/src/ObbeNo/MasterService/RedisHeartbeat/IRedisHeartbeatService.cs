/*
 * Starts watching the Redis connection, answers health checks synchronously or asynchronously, and
 * raises OnRedisConnectionFailure on connection failure.
 */
using System;
using System.Threading.Tasks;

namespace PoweredBy.MasterService.RedisHeartbeat
{
    public interface IRedisHeartbeatService : IDisposable
    {
        event EventHandler<EventArgs> OnRedisConnectionFailure;
        void Start();
        Task<bool> HealthCheckRedisService();
        bool IsRedisHealthy();
    }
}
