namespace Torronix.ApciPlus.Architecture.ValueRecord
{
    //This interface shall not be exposed outside the database layer  to avoid inconsistent modifications
    internal interface IBoolRecordBuilder : IPrimitiveRecordBuilder
    {
    }
}
