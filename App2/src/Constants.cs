/*
 * Holds two shared integer animation delays, one for start and one for end, both set to 20.
 */
namespace App2
{
    static class Constants
    {
       internal const int animationStartDelay = 20;
       internal const int animationEndDelay = 20;
    }
}
