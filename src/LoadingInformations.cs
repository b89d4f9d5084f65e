/*
 * Maps populator errors to user-facing warnings and raises WarningAdded for each. The mapping
 * depends on whether the error came from the database or from an import.
 */
using System;
using BLCommon;
using Usuals.EventTools;

namespace Pop
{
    public class LoadingInformations : ILoadingInformations
    {
        public event EventHandler<ValueEventArgs<ErorrWarning>> WarningAdded;
        public LoadingInformations()
        {

        }
        /// <summary>
        /// Only PopulatorError values are handled; other objects and any other source produce no
        /// warning.
        /// </summary>
        public void ProcessError(object _error, ErrorSource _source)
        {
            if(_error is PopulatorError)
            {
                switch(_source)
                {
                    case ErrorSource.Database:
                        ProcessDatabasePopulatorError((PopulatorError)_error);
                        break;
                    case ErrorSource.Import:
                        ProcessLoadingPopulatorError((PopulatorError)_error);
                        break;
                }
            }
        }
        /// <summary>
        /// For database errors, a bad format is reported as a bad database and a missing
        /// identification has its own warning. None is silent, and unlisted values become
        /// UnknownError.
        /// </summary>
        private void ProcessDatabasePopulatorError(PopulatorError _error)
        {
            switch(_error)
            {
                case PopulatorError.NoIdentification:
                    NotifyWarningAdded(ErorrWarning.NoIdentification);
                    break;
                case PopulatorError.BadFileFormat:
                    NotifyWarningAdded(ErorrWarning.BadDatabaseFormat);
                    break;
                case PopulatorError.FailedFileAccess:
                    NotifyWarningAdded(ErorrWarning.FailedFileAccess);
                    break;
                case PopulatorError.UnknownDICOM:
                    NotifyWarningAdded(ErorrWarning.UnknowDICOM);
                    break;
                case PopulatorError.None:
                    break;
                default:
                    NotifyWarningAdded(ErorrWarning.UnknownError);
                    break;
            }
        }
        /// <summary>
        /// For import errors, NoIdentification is not listed, so it falls to UnknownError, and a
        /// bad format is reported as a bad file.
        /// </summary>
        private void ProcessLoadingPopulatorError(PopulatorError _error)
        {
            switch (_error)
            {
                case PopulatorError.BadFileFormat:
                    NotifyWarningAdded(ErorrWarning.BadFileFormat);
                    break;
                case PopulatorError.FailedFileAccess:
                    NotifyWarningAdded(ErorrWarning.FailedFileAccess);
                    break;
                case PopulatorError.UnknownDICOM:
                    NotifyWarningAdded(ErorrWarning.UnknowDICOM);
                    break;
                case PopulatorError.None:
                    break;
                default:
                    NotifyWarningAdded(ErorrWarning.UnknownError);
                    break;
            }
        }
        /// <summary>
        /// The event is raised synchronously on the caller's thread; with no subscribers the
        /// warning is dropped.
        /// </summary>
        private void NotifyWarningAdded(BLCommon.ErorrWarning _warning)
        {
            WarningAdded?.Invoke(this, new ValueEventArgs<BLCommon.ErorrWarning>(_warning));
        }
    }
}
