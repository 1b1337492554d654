/// <summary>
/// Result codes for account, purchase, contact and squad requests. Succeeded is 0 and the rest
/// count up by one, read and sent as ushort.
/// </summary>
public enum ErrorCode : int
{
    Succeeded = 0,

    UndefinedError,
    NoCharacter,

    CreateAccountExistedAccount,
    AccountExistedName,

    AccountNotExist,
    GetAccountNotExist,

    LoginAccountWrongPassword,

    GoodsPurchaseAtMaximumAmount,

    ContactChallengeOffline,
    ContactChallengeRetrieved,
    ContactChallengeBusy,
    ContactChallengeReject,
    ContactNameNotExist,
    ContactAlreadyFriended,

    SquadJoinNoneAvailable,
};
