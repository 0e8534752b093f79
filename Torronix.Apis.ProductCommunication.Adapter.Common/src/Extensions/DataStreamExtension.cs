/*
 * Turns the streaming choice in stream metadata into a new Rx subject of responses, one fresh
 * instance per call, so each caller gets its own stream with the replay behaviour the option asks
 * for.
 */
using System;
using System.Reactive.Subjects;
using Torronix.Apis.ProductCommunication.Infrastructure.Messages.Common;
using Torronix.Apis.ProductCommunication.Infrastructure.Messages.Interfaces;

namespace Torronix.Apis.ProductCommunication.Adapter.Common.Extensions
{
    internal static class DataStreamExtension
    {
        /// <summary>
        /// This method is used to obtain subject object depending upon the data streaming usage.
        /// </summary>
        /// <param name="metadata"></param>
        /// <returns></returns>
        /// <exception cref="ArgumentException"></exception>
        public static ISubject<IResponse> ConvertToSubject(this DataStreamMetadata metadata)
        {
            switch (metadata.DataStreamOption)
            {
                case DataStreamOption.Subject:
                    return new Subject<IResponse>();
                case DataStreamOption.ReplaySubject:
                    // Keeps every response it has seen and replays all of them to subscribers that
                    // join later.
                    return new ReplaySubject<IResponse>();
                case DataStreamOption.AsynchronousSubject:
                    return new AsyncSubject<IResponse>();
                case DataStreamOption.BehaviorSubject:
                    // Seeded so that a subscriber joining before any real response at once
                    // receives a waiting-for-execution response.
                    return new BehaviorSubject<IResponse>(new WaitingForExecutionResponse());
                default:
                    throw new ArgumentException($"The parameter data stream was of an unknown type {metadata.DataStreamOption}", nameof(metadata));
            }
        }
    }
}
