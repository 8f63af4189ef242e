/*
 * Carries the inputs a thread controller needs. The configuration and features configuration are
 * required when the object is built, and a null for either throws ArgumentNullException. The
 * callback may be null. The volume size validator, readiness repository and the auto-start and
 * desktop flags are optional and are set through properties afterwards.
 */
using mireza.Migration.Core;
using PoweredBy.DataAccess.Repositories.Interfaces;
using System;
using mireza.Common.Configs;
using PoweredBy.Domain.VolumeSizeValidator;

namespace mireza.Migration.MigrationProcess.Controllers
{
  public class ThreadControllerParameters
  {
    private Configuration mConfiguration;
    private UpdateUserDelegate mCallback;
    private IFeaturesConfiguration _mFeaturesConfiguration;
    private IVolumeSizeValidator _mVolumeSizeValidator;
    private IMigrationReadinessRepository _mReadinessRepository;
    private bool mAutoStart;
    private bool mIsDesktop;

    public ThreadControllerParameters(Configuration configuration, UpdateUserDelegate callback, IFeaturesConfiguration featuresConfiguration)
    {
      // Only the constructor rejects null; the public setter accepts any value later.
      Configuration = configuration ?? throw new ArgumentNullException("configuration");
      Callback = callback;
      AssignFeaturesConfiguration(featuresConfiguration ?? throw new ArgumentNullException("featuresConfiguration"));
    }

    public Configuration Configuration
    {
      get => mConfiguration;
      set => mConfiguration = value;
    }

    public UpdateUserDelegate Callback
    {
      get => mCallback;
      set => mCallback = value;
    }

    public IFeaturesConfiguration FeaturesConfiguration => _mFeaturesConfiguration;

    /// <summary>
    /// Private, so the features configuration is fixed at construction and has no public setter.
    /// </summary>
    private void AssignFeaturesConfiguration(IFeaturesConfiguration featuresConfiguration)
    {
      _mFeaturesConfiguration = featuresConfiguration;
    }

    public IVolumeSizeValidator VolumeSizeValidator { get => _mVolumeSizeValidator; set => _mVolumeSizeValidator = value; }
    public IMigrationReadinessRepository ReadinessRepository { get => _mReadinessRepository; set => _mReadinessRepository = value; }
    public bool AutoStart { get => mAutoStart; set => mAutoStart = value; }
    public bool IsDesktop
    {
      get => mIsDesktop; 
      set => mIsDesktop = value;
    }
  }
}
