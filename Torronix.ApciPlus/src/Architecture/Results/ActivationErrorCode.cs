/*
 * Lists the outcomes of an activation attempt; Ok is zero, so a default value reads as success.
 */
namespace Torronix.ApciPlus.Architecture.Results
{
  public enum ActivationErrorCode
  {    
    Ok,
    AlreadyInCalibrationMode,
    ConditionsNotCorrect,
    WrongPinCode,
    WrongPinCodeCardLocked,
    IncorrectMessageLengthRequestSeed,
    IncorrectMessageLengthSendKey,
    ValueOfAccessTypeNotValidRequestSeed,
    ValueOfAccessTypeNotValidSendKey,
    PinNotNeededOrAlreadyThere,
    GeneralReject
  }
}
