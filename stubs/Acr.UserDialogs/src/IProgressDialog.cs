// Stands in for Acr.UserDialogs' IProgressDialog: a shown busy indicator, closed by Dispose.
using System;

namespace Acr.UserDialogs
{
    public interface IProgressDialog : IDisposable
    {
    }
}
