/*
 * Base class for SDK services. It stores a service name and the SDK context, and gives subclasses
 * helpers that send logging, date parsing, request building and response parsing through that
 * context. A subclass passes its name and context to the constructor once, and the helpers then
 * read these protected fields. NotLoggedIn turns an action phrase into a failed result with the
 * not-logged-in error. The two CreateResponseParser overloads choose a strict or a plain parser
 * based on a flag.
 */
using System;
using PRILALIO.SDK.Contracts;
using PRILALIO.SDK.Contracts.Attributes;
using PRILALIO.SDK.Contracts.Enums;
using PRILALIO.SDK.Contracts.Internal;
using PRILALIO.SDK.Internal.Util;
using PRILALIO.SDK.Network.Models;

namespace PRILALIO.SDK.Internal.Service
{
    [Preserve]
    internal abstract class InternalService
    {
        [Preserve]
        protected InternalService(string name, Context context)
        {
            ServiceName = name;
            _context = context;
        }

        protected void Log(string msg,
            LogLevel logLevel = LogLevel.L1_Debug,
            FlowData? flowData = null)
        {
            // When no context was given, Log does nothing, so a service built without a context
            // can still call it.
            if (_context is not null)
            {
                _context.Log(msg, logLevel, flowData);
            }
        }

        protected Result NotLoggedIn(string action)
        {
            return NotLoggedIn<Result>(action);
        }

        protected T NotLoggedIn<T>(string action)
            where T : Result, new()
        {
            // The error text embeds the action phrase: for example, action "save data" gives "In
            // order to save data, you must first be logged in". The base Result is built first and
            // then passed through CastTo to produce T.
            return new Result
            {
                Success = false,
                Error = new Error(Contracts.Enums.Errors.InvalidState.NotLoggedIn,
                    string.Format(Contracts.StandardConstantValues.Defaults.Culture,
                        "In order to {0}, you must first be logged in", action))
            }.CastTo<T>();
        }

        protected DateTime? ParseDateTime(string input, string functionName, string timeDescriptor,
            FlowData? fd = null)
        {
            return input.ParseDateTime(functionName, timeDescriptor, ServiceName, _context.Logger, fd);
        }

        protected PRILALIOResponseParser CreateResponseParser(Response response, FlowData? flowData = null,
            bool hasJSONBody = true, bool strictHttpCode = false)
        {
            if (!strictHttpCode) {
                return new PRILALIOResponseParser(_context, response, hasJSONBody, flowData);
            }
            else {
                return new StrictHttpCodePRILALIOResponseParser(_context, response, hasJSONBody, flowData);
            }
        }

        protected PRILALIOResponseParser<T> CreateResponseParser<T>(Response response, FlowData? flowData = null,
            bool hasJSONBody = true, bool strictHttpCode = false)
            where T : HTTPBodyBase
        {
            if (!strictHttpCode) {
                return new PRILALIOResponseParser<T>(_context, response, hasJSONBody, flowData);
            }
            else {
                return new StrictHttpCodePRILALIOResponseParser<T>(_context, response, hasJSONBody, flowData);
            }
        }

        protected RequestBuilder CreateRequestBuilder(FlowData? fd)
        {
            return new RequestBuilder(_context, fd);
        }

        #region Private

        protected Context _context;

        protected string ServiceName;

        #endregion Private
    }
}
