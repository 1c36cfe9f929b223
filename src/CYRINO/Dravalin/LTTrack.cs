/*
 * Declares tracking handler delegates and enums, plus LTTrack, which forwards milestone events to
 * a DapiClientV2. Initialize must run before Singleton is used. The first call creates the
 * instance and later calls return it unchanged. LogMilestone copies the caller's arguments, adds
 * the client id and passes the call to the client under SavedOfflineCategory.
 */
using System.Collections.Generic;

namespace CYRINO.Dravalin {
  public delegate void LTTrackPreSendHandler(Dictionary<string, object> arguments);

  public delegate void LTTrackQETrackHandler(string name, Dictionary<string, object> arguments, string category);

  public delegate void LTTrackResponseHandler(string trackMethod, string data, string errorMessage);

  public enum LTTrackFriendAction {
    LTTrackFriendActionAdd,
    LTTrackFriendActionRemove
  };

  public enum LTTrackGoodsSubType {
    LTTrackGoodsSubTypePerpetual,
    LTTrackGoodsSubTypeNull
  };

  public enum LTTrackGoodsType {
    LTTrackGoodsTypeConsumable,
    LTTrackGoodsTypeDurable
  };

  public enum LTTrackPaymentProvider {
    LTTrackPaymentProviderAndroid,
    LTTrackPaymentProviderATT,
    LTTrackPaymentProviderFBCredits,
    LTTrackPaymentProviderGameCard,
    LTTrackPaymentProviderGlobalCollect,
    LTTrackPaymentProviderITunes,
    LTTrackPaymentProviderOfferPal,
    LTTrackPaymentProviderPaymenTech,
    LTTrackPaymentProviderPayPal,
    LTTrackPaymentProviderSprint,
    LTTrackPaymentProviderTMobile
  };

  public enum LTTrackPerfMetric {
    LTTrackPerfMetricAPI,
    LTTrackPerfMetricFPS,
    LTTrackPerfMetricBandwidth,
    LTTrackPerfMetricMemUsage,
    LTTrackPerfMetricTransition,
    LTTrackPerfMetricRequest,
    LTTrackPerfMetricLoad,
    LTTrackPerfMetricError,
    LTTrackPerfMetricTiming
  };

  public enum LTTrackPermissionAction {
    LTTrackPermissionActionGrant,
    LTTrackPermissionActionDeny
  };

  /// <summary>
  /// Values 1 and 24 match the same-named ZDKSNID members, so those cast across by int. ZDKSNID has
  /// no member with value 22.
  /// </summary>
  public enum LTTrackSNID : int {
    Facebook    = 1,
    LTWFN       = 22,
    Anonymous   = 24
  };
}

namespace CYRINO.Dravalin {
  /// <summary>
  /// Sends tracking calls. They are kept on disk while offline and retried on error.
  /// </summary>
  public class LTTrack {
    public const string SavedOfflineCategory = "ztrackCallsToBeSavedOffline";

    private readonly DapiClientV2 dapi;

    /// <summary>
    /// Stays null until Initialize runs, and only Initialize can assign it.
    /// </summary>
    public static LTTrack Singleton { get; private set; }

    private LTTrack(DapiClientV2 dapi) {
      this.dapi = dapi;
    }

    public static LTTrack Initialize(DapiClientV2 dapi) {
      // Once Singleton exists the dapi argument is ignored, so a client passed to a later call is
      // never used.
      if (Singleton == null)
        Singleton = new LTTrack(dapi);
      return Singleton;
    }

    public void LogMilestone(Dictionary<string, object> arguments) {
      // Works on a copy so the caller's dictionary is left without clientId. Any clientId key
      // already in the input is overwritten here.
      var args = new Dictionary<string, object>(arguments);
      args["clientId"] = (int)LTConstants.ClientId;
      dapi.Call(new DAPICallV2_Track("track.logMilestone", args, SavedOfflineCategory, null), false);
    }
  }
}
