/*
 * Holds the data service and a service name for derived services; the protected constructor throws
 * ArgumentNullException for a null data service before storing the name.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Core.FE.Services.Abstractions.Interfaces;

namespace Core.FE.Services;

public class BaseService : IBaseService
{
    [NotNull]
    protected readonly IDataService DataService;
    
    protected string BaseServiceName { [return:NotNull] get; }

    protected BaseService([DisallowNull] IDataService dataService, [DisallowNull] string baseServiceName)
    {
        DataService = dataService ?? throw new ArgumentNullException(nameof(dataService));
        BaseServiceName = baseServiceName;
    }
}
