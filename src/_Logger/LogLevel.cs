namespace _Logger
{
    public enum LogLevel
    {
        /// <summary>
        /// Runs from Error at 0 to Debug at 3, so numeric comparisons follow this order.
        /// </summary>
        Error=0,       //refers to errors
        Information=1, //refers to general information
        Trace=2,       //refers to variables inside tasks
        Debug=3        //refers to global variables
    }
}
