/*
 * Sets ten core outcome codes, 0 to 9, and five further ones, 10 to 14, and folds the many status
 * names the services report into them as aliases. An alias is the same value, so ResponseStatus.OK
 * == ResponseStatus.Success holds.
 */
namespace MelriTro.SharedInfra
{
    public enum ResponseStatus
    {
        /// <summary>
        /// Success is zero, so default(ResponseStatus) and any unset field of this type read as
        /// Success, not as an error.
        /// </summary>
        Success = 0,
        Error = 1,
        Conflict = 2,
        NotFound = 3,
        NoContent = 4,
        Created = 5,
        BadRequest = 6,
        InternalServerError = 7,
        Forbidden = 8,
        Unauthorized = 9,

        // The same outcomes under the other names the services use.
        SUCCESS = Success, OK = Success, Ok = Success, success = Success, Sucess = Success, Successful = Success, RETRIEVED = Success, NoError = Success, OK_ = Success, RequestSuccessful = Success, OperationExecuted = Success, Updated = Success, COMPLETED = Success,
        /// <summary>
        /// Two aliases of one value cannot both be case labels in a switch, because C# rejects
        /// duplicate constants there.
        /// </summary>
        Failed = Error, Failure = Error, Fail = Error, FAIL = Error, FAILED = Error, ERROR = Error, ERROR_ = Error, DataError = Error, AddDataFailed = Error, DeleteDataFailed = Error, UserError = Error,
        UpdateConflict = Conflict, CONFLICT = Conflict, DuplicatePluginName = Conflict, DuplicateError = Conflict, Duplicate = Conflict, DUPLICATE = Conflict, ALREADY_EXISTS_ = Conflict, TitleInUse = Conflict,
        /// <summary>
        /// ToString on an aliased value may return any name with that value, not necessarily the
        /// core name, so compare by value and not by string.
        /// </summary>
        NOT_FOUND = NotFound, RecordNotFound = NotFound, ObjectNotFound = NotFound, DOESNOT_EXISTS = NotFound, NoRecordsFound = NotFound, ENTITY_NOT_EXIST = NotFound, ResourceNotFound = NotFound, RECORDNOTFOUND = NotFound, NotExist = NotFound, NOTFOUND_ = NotFound, ItemNotFound = NotFound, FileNotFound = NotFound, SETTINGS_NOTFOUND = NotFound, NOTFOUND = NotFound,
        EmptyResponse = NoContent,
        CREATED = Created, CREATED_ = Created, SuccessCreated = Created, INSERTED = Created, Added = Created,
        BAD_REQUEST = BadRequest, Bad_Request = BadRequest, ValidationFailed = BadRequest, InputValidationError = BadRequest, ValidationError = BadRequest, InvalidRequest = BadRequest, InValidFormat = BadRequest, INVALID_INPUT = BadRequest, FieldErrors = BadRequest, Invalid = BadRequest, INVALID_DATA = BadRequest, INVALID = BadRequest, VALIDATION = BadRequest, ErrorValidating = BadRequest, Unprocessable = BadRequest, UNPROCESSABLE_ENTITY = BadRequest,
        INTERNAL_SERVER_ERROR = InternalServerError, GENERAL_EXCEPTION = InternalServerError, EXCEPTION = InternalServerError, SERVER_ERROR = InternalServerError, CriticalError = InternalServerError, ErrorNotHandled = InternalServerError, platformError = InternalServerError,
        NotAllowed = Forbidden, FORBIDDEN = Forbidden, Restricted = Forbidden,
        NotAuthorized = Unauthorized, UNAUTHORIZED = Unauthorized, RemoteServerUnauthorized = Unauthorized,

        // Outcomes of their own; GetResponse answers them with its default.
        Warning = 10,
        /// <summary>
        /// WarningMessage shares 10 with Warning, and a new distinct outcome needs a number above
        /// 14 so it merges with no existing one.
        /// </summary>
        WarningMessage = Warning,
        PartialContent = 11,
        InProgress = 12,
        NotAcceptable = 13,
        ExecutionContinueForInvalidData = 14,
        /// <summary>
        /// These suffixed names still alias core values 0, 1, 3, 5 and 2, although they sit after
        /// the outcomes of their own.
        /// </summary>
        OK_200 = Success,
        ERROR_1 = Error,
        NOTFOUND_404 = NotFound,
        CREATED_201 = Created,
        ALREADY_EXISTS_409 = Conflict
    }
}
