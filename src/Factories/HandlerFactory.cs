/*
 * Maps a MoneyMode value to a new money handler, real or play; any other value, including an
 * undefined enum number, raises an ArgumentException.
 */
using System;
using FactoryContracts;
using MoneyHandlers;
using MoneyModes;
using PlayMoney;
using RealMoney;
using Strings;

namespace Factories
{
    class HandlerFactory : IHandlerFactory
    {
        public IMoneyHandler CreateHandler(MoneyMode e)
        {
            // Each call builds a fresh handler, and nothing is cached between calls.
            switch (e)
            {
                case MoneyMode.Real:
                    return new RealMoneyHandler();
                case MoneyMode.Play:
                    return new PlayMoneyHandler();
            }

            // Unknown --> throw exception
            throw new ArgumentException(Resources.GetString(44770));
        }
    }
}
