/*
 * Progress data for a data source update: a percentage and an untyped user state.
 */
namespace Torronix.ApciPlus.Architecture.Commands.DataSourceUpdate
{
    public interface IDataSourceUpdateProgressChangedArgs
    {
        int ProgressPercentage { get; }

        object UserState { get; }
    }
}
