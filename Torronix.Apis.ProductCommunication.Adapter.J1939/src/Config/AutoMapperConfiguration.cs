using AutoMapper;
using Torronix.Apis.ProductCommunication.Adapter.J1939.Models.Profiles;


namespace Torronix.Apis.ProductCommunication.Adapter.J1939.Config
{
    using System;
    using AutoMapper;



    /// <summary>
    /// define the automapper configuration
    /// there are 2 instances defined here
    /// </summary>
    public static class AutoMapperConfiguration
    {


        /// <summary>
        /// Both fields are built in the static constructor and never reassigned; each Lazy defaults
        /// to thread-safe execution and publication, so concurrent first reads build one
        /// configuration and one mapper.
        /// </summary>
        private static readonly Lazy<IMapper> LazyMapper;
        private static readonly Lazy<MapperConfiguration> LazyConfiguration;

        static AutoMapperConfiguration()
        {
            LazyConfiguration = new Lazy<MapperConfiguration>(() =>
            {
                return new MapperConfiguration(cfg =>
                {                   
                    // Only this profile is registered, so maps not defined in it are unavailable.
                    cfg.AddProfile<InfrastructureToModelProfile>(); //mapping between infrastructure and model objects
                });

            });

            // Reads Configuration, so the first Mapper access also builds the configuration; every
            // caller then shares this single mapper.
            LazyMapper = new Lazy<IMapper>(() => Configuration.CreateMapper());
        }

        /// <summary>
        /// returns the lazy configuration
        /// </summary>
        /// <returns>the mapper configuration</returns>
        public static MapperConfiguration Configuration => LazyConfiguration.Value;

        /// <summary>
        /// returns the lazy mapper
        /// </summary>
        /// <returns>the lazy mapper</returns>
        public static IMapper Mapper => LazyMapper.Value;
    }
}
