/*
 * Request states 0 to 3 as int constants, with PENDING as 0.
 */
namespace SelraNor.Enums
{
    public static class RequestState
    {
        public const int PENDING = 0;
        public const int DOING = 1;
        public const int FINISH = 2;
        public const int CANCELED = 3;
    }
}
