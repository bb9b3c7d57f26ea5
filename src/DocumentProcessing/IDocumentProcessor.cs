/*
 * Declares an internal contract with two operations: counting the nodes of an XmlDocument and
 * computing a decimal amount from four inputs.
 */
using Unity;
using log4net;
using log4net.Core;
using log4net.Filter;
using log4net.Appender;
using log4net.Layout;
using log4net.Config;
using System.Xml;
using Logging;

namespace DocumentProcessing
{
	internal interface IDocumentProcessor
	{
		int CountNodes(XmlDocument document);

		decimal ComputeAmount(int firstValue, string text, int secondValue, decimal amount);
	}
}
