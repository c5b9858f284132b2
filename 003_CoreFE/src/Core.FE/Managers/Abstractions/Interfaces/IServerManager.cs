/*
 * Contract describing the backend server. It exposes the protocol, host, port and optional API
 * path, the server and API URIs, the CaseStrategy, and optional extra headers. Host is the only
 * settable member. ServerUrlChanged raises empty args, so listeners must re-read the properties.
 * EnsureServerInfoLoaded returns a Task that callers can await before reading server info.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Threading.Tasks;
using Core.Enums;
using Core.FE.Events;
using Core.FE.Models;

namespace Core.FE.Managers.Abstractions.Interfaces
{
    public interface IServerManager
    {
        event EventHandler<ServerUrlChangedEventArgs> ServerUrlChanged;

        string Protocol
        {
            [return: NotNull]
            get;
        }

        string Host
        {
            [return: NotNull]
            get;

            [param: DisallowNull]
            set;
        }

        ushort Port
        {
            get;
        }

        [MaybeNull]
        string ApiPath
        {
            [return: MaybeNull]
            get;
        }

        Uri ServerUrl
        {
            [return: NotNull]
            get;
        }

        Uri ApiUrl
        {
            [return: NotNull]
            get;
        }

        CaseStrategy CaseStrategy { get; }

        [MaybeNull]
        IDictionary<string, string> ExtraHeaderKeys
        {
            [return: MaybeNull]
            get;
        }

        Task EnsureServerInfoLoaded();
    }
}
