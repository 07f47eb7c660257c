namespace SquidShared
{
    /// <summary>
    /// Steps informations returned by user 
    /// </summary>
    public class Steps : ISquidTable<Steps>
    {
        public int ID_MOD_FK;
        public int STEPDT;
        public int STEPFROM;
        public int STEPTO;
    }
}
