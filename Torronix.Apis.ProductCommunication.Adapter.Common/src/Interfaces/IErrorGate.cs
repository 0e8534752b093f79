/*
 * Holds an exception from vehicle adapter work and reports through HasError whether one is set;
 * response subjects are registered with the gate through AddSubject.
 */
using System;
using System.Reactive.Subjects;
using Torronix.Apis.ProductCommunication.Infrastructure.Messages.Interfaces;

namespace Torronix.Apis.ProductCommunication.Adapter.Common.Interfaces
{
    /// <summary>
    /// VehicleAdapter wrapper for creating general Exception
    /// </summary>
    internal interface IErrorGate
    {
        /// <summary>
        /// Returns Exception
        /// </summary>
        Exception Exception { get; }

        /// <summary>
        /// Checks if Exception is set
        /// </summary>
        bool HasError { get; }

        void AddSubject(Subject<IResponse> subject);

    }
}
