// Stand-in for the BeauRoutine coroutine library: the game imports the namespace but calls none of it
// (its routines are not used), so only the namespace exists here.
namespace BeauRoutine
{
    public static class Routine { }
}
