/*
 * Hands out one position service per channel name from a process-wide map. A read under the reader
 * lock returns an existing entry. On a miss the writer lock is taken, the map is checked again,
 * and the service is built through T's public parameterless constructor. The untyped overloads
 * build DaltaRio, and the no-argument one uses the default order-service channel name.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Puzzle.Predefine.Constants;
using Puzzle.Predefine.Interfaces.Services.PositionService;

namespace DaltaRio
{
    public class DaltaRioFactory : IPositionServiceFactory
    {
        public IPositionService FetchPositionService<T>(string channel) where T : IPositionService
        {
            try
            {
                _osfLock.AcquireReaderLock(-1);
                if (_mapBackGroundServices.ContainsKey(channel))
                {
                    return _mapBackGroundServices[channel];
                }
            }
            finally
            {
                _osfLock.ReleaseReaderLock();
            }

            try
            {
                _osfLock.AcquireWriterLock(-1);
                if (!_mapBackGroundServices.ContainsKey(channel))
                {
                    // Once a channel has a service, later calls with another T still get that
                    // first instance. A T with no public parameterless constructor gets null from
                    // GetConstructor and fails here.
                    var instance = (IPositionService)typeof(T).GetConstructor(new Type[0]).Invoke(new object[0]);
                    _mapBackGroundServices.Add(channel, instance);
                }
                return _mapBackGroundServices[channel];
            }
            finally
            {
                _osfLock.ReleaseWriterLock();
            }
        }

        public IPositionService FetchPositionService(string service)
        {
            return FetchPositionService<DaltaRio>(service);
        }

        public IPositionService FetchPositionService()
        {
            return FetchPositionService(PuzzleConstant.OrderServiceName_Default);
        }

        private static ReaderWriterLock _osfLock = new ReaderWriterLock();
        private static Dictionary<string, IPositionService> _mapBackGroundServices = new Dictionary<string, IPositionService>();
    }
}
