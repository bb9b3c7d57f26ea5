/*
 * Declares an internal logging contract with four Write overloads, which name the source either by
 * a Type or by a string and take an Exception or not, each alongside the message and a message
 * type.
 */
using System;
using Unity;
using log4net;
using log4net.Core;
using log4net.Filter;
using log4net.Appender;
using log4net.Layout;
using log4net.Config;

namespace Logging
{
	internal interface ILogger
	{
		void Write(Type sourceType, object message, BramebexHHGenerator.Log.LogMessageType messageType);

		void Write(Type sourceType, object message, Exception exception, BramebexHHGenerator.Log.LogMessageType messageType);

		void Write(string sourceName, object message, BramebexHHGenerator.Log.LogMessageType messageType);

		void Write(string sourceName, object message, Exception exception, BramebexHHGenerator.Log.LogMessageType messageType);
	}
}
