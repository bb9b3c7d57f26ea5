/*
 * Declares an internal contract for processing one poker game with a chosen hand-save model.
 */
namespace GameFlow
{
    internal interface IGameProcessor
    {
        void Process(BovadaHHGenerator.iPoker.Model.Game aPokerGame, CardCatcher.Portable.Enum.HandSaveModel saveModel);
    }
}
