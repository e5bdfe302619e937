namespace Galsarix.Ics.FileFormats.Cbi
{
    /// <summary>
    /// Base of the movement information records that follow a movement; each reads its own fields
    /// from position 17 on.
    /// </summary>
    public abstract class MovementInformationBase : RecordBase
    {
        protected MovementInformationBase(string record) : base(record)
        {
        }

        protected MovementInformationBase(string record, int lineNumber) : base(record, lineNumber)
        {
        }

        protected MovementInformationBase(int length) : base(length)
        {
        }
    }
}
