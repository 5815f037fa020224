// Stand-in for CurlUnity's CurlMulti and CurlMultiUpdater, written for this project's build; not the library.
// Transfers started with CurlEasy.MultiPerform run on their own and post their results to the main loop,
// so the multi handle holds nothing and the updater has nothing to pump.
using System;
using UnityEngine;

namespace CurlUnity
{
    public class CurlMulti
    {
        public CurlMulti(IntPtr ptr = default)
        {
        }
    }

    public class CurlMultiUpdater : MonoBehaviour
    {
    }
}
