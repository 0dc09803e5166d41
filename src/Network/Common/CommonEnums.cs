namespace BackItUp.Network.Common
{
    /// <summary>
    /// How a request ended.
    /// </summary>
    public enum ReadyState
    {
        Success,
        Failed,
        Cancelled
    }

    /// <summary>
    /// Errors of the account and storage services. HTTP status codes are cast into it, so only
    /// Unauthorized and ServiceUnavailable carry HTTP values; the others lie above every HTTP code.
    /// </summary>
    public enum ServerErrors
    {
        NoError = 0,
        UnknownError = 1,
        GeneralNetworkError = 2,
        Unauthorized = 401,
        ServiceUnavailable = 503,
        ServiceInMentance = 1000,
        AcceptTOSEmailMissing,
        AcceptTOSTosDateMissing,
        AcceptTOSTosDateInvalid,
        AcceptTOSEmailNotFound,
        AcceptTOSTosDateOld,
        LoginDataMissing,
        LoginNicknameMissing,
        LoginPwdMissing,
        LoginInactived,
        LoginEmailPwdDismatched,
        LoginEmailNotFound,
        LoginAcceptNewTOS
    }

    /// <summary>
    /// OAuth grant types; the member name is what is sent.
    /// </summary>
    public enum Grant_Type
    {
        password
    }

    public enum SortBy
    {
        Name_Asce
    }
}
