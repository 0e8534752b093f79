/*
 * Builds one shared configuration from five mapping profiles and one mapper from it, both deferred
 * until first use.
 */
using System;
using AutoMapper;
using Torronix.GDSP.NAMS.Contract;

namespace Torronix.Apis.Nams.Parsers
{

    public static class AutoMapperConfiguration
    {
        static AutoMapperConfiguration()
        {
            LazyConfiguration = new Lazy<MapperConfiguration>(() => new MapperConfiguration(cfg =>
            {
                cfg.AddProfile<NodeDomainToServiceProfile>();
                cfg.AddProfile<NodeServiceToDomainProfile>();
                cfg.AddProfile<ProductProfile>();
                cfg.AddProfile<RequestProfile>();
                cfg.AddProfile<ParameterProfile>();
            }));
            // The mapper's factory reads Configuration, so the first Mapper access also builds the
            // configuration; Lazy's default thread safety runs each factory once even under
            // concurrent first access.
            LazyMapper = new Lazy<IMapper>(() => Configuration.CreateMapper());
        }

        private static readonly Lazy<IMapper> LazyMapper;
        private static readonly Lazy<MapperConfiguration> LazyConfiguration;
        public static MapperConfiguration Configuration => LazyConfiguration.Value;

        public static IMapper Mapper => LazyMapper.Value;
    }
}
