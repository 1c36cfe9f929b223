/*
 * Names the integer error codes returned by the leaderboard service, grouped by hundreds. The 100s
 * cover app id and auth, the 200s the leaderboard in the request, the 300s templates, JSON and
 * query fields, the 400s key and value checks, and 600 preflight validation. The values are
 * explicit, so a received int casts straight to a member. A number not listed still casts but
 * matches no named member.
 */
namespace CYRINO.Dravalin.LeaderboardsV2Model {
  public enum LeaderboardErrorCode : int {
    MissingAppIdInRequest           = 100,
    InvalidAppId                    = 101,
    MissingAppIdInHeader            = 102,
    MismatchedAppId                 = 103,
    AppAuthRequired                 = 104,
    UnsupportedNetworkId            = 105,
    /// <summary>
    /// The four InvalidSelfAuth members, like InvalidJson1 and InvalidJson2, differ only by number,
    /// so handle them by value.
    /// </summary>
    InvalidSelfAuth1                = 106,
    InvalidSelfAuth2                = 107,
    InvalidSelfAuth3                = 108,
    InvalidSelfAuth4                = 109,
    PBRFailure                      = 110,
    DAPIAuthFailure                 = 111,
    InvalidPassword                 = 112,
    NoClientWrite                   = 113,
    AppIdMissing                    = 200,
    LeaderboardMissingFromRequest   = 201,
    LeaderboardDisabled             = 202,
    LeaderboardNameTooLong          = 203,
    UnknownTemplate                 = 300,
    InvalidJson1                    = 301,
    PeriodNotFound                  = 302,
    ScoresNotAvailableForPeriod     = 303,
    TierNotFound                    = 304,
    BucketNotFound                  = 305,
    FieldInvalid_Incr               = 306,
    FieldInvalid_Score              = 307,
    InvalidJson2                    = 308,
    QueryTypeMissing                = 309,
    QueryTypeUnknown                = 310,
    FieldInvalid_BeforeOrAfter      = 311,
    FieldInvalid_Rank               = 312,
    OperationTypeInvalid            = 313,
    IDsMissing                      = 314,
    IncrCannotChangeTier            = 315,
    DefaultTierMissing              = 316,
    BadKey                          = 400,
    BadValue                        = 401,
    BadKeyLength                    = 402,
    BadValueLength                  = 403,
    BadKeyChars                     = 404,
    BadValueChars                   = 405,
    BadValueSize                    = 406,
    VadKeyFormat                    = 407,
    BadValueFormat                  = 408,
    ValueNotMutable                 = 409,
    InvalidValue                    = 410,
    /// <summary>
    /// No codes are defined between 411 and 599.
    /// </summary>
    PreflightValidationFail         = 600
  };
}
