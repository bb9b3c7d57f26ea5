/*
 * Mirrors one command of the web client's JSON. The property names keep the JSON's own lowercase
 * spelling so that fields match by name, and CatcherJsonDataObject.cmd holds the result.
 */
namespace BramebexHHGenerator.Catcher
{
    /// <summary>
    /// A command of the web client, as its JSON names the fields.
    /// </summary>
    internal class CommandJsonDataObject
    {
        /// <summary>
        /// A property typed object keeps whatever JSON value arrives, whether number or text.
        /// CatcherHelper.ParsePrize, for one, accepts such a value and reads a whole number as
        /// cents.
        /// </summary>
        public object gid { get; set; }

        public string pid { get; set; }

        /// <summary>
        /// These arrays stay null when a message leaves them out.
        /// </summary>
        public int[] bcard { get; set; }

        public object card { get; set; }

        public int[] card1 { get; set; }

        public int[] card2 { get; set; }

        public int[] card3 { get; set; }

        public int[] card4 { get; set; }

        public int[] card5 { get; set; }

        public int[] card6 { get; set; }

        public int[] card7 { get; set; }

        public int[] card8 { get; set; }

        public int[] card9 { get; set; }

        /// <summary>
        /// An int property a message does not set stays 0.
        /// </summary>
        public int seat { get; set; }

        public object account { get; set; }

        public object btn { get; set; }

        public object bet { get; set; }

        public object raise { get; set; }

        public object ante { get; set; }

        public object dead { get; set; }

        public int state { get; set; }

        public int type { get; set; }

        public object regSeatNo { get; set; }

        public object mySeat { get; set; }

        public object tableState { get; set; }

        public uint tableNo { get; set; }

        public uint stageNo { get; set; }

        public int place { get; set; }

        public int rank { get; set; }

        public object prize { get; set; }

        public int cash { get; set; }

        public int buyin { get; set; }

        public int buyinFee { get; set; }

        public string nickname { get; set; }
    }
}
