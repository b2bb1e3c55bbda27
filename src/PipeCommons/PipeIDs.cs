/*
 * Fixed GUID strings shared with the other side of the pipe: two name the pipes, and the rest mark
 * message kinds such as quit, progress, finished and show or hide installer.
 */
using System;
using Newtonsoft.Json;

namespace PipeCommons {
    public class PipeIDs {

        public static string guidPipeOut = "e5eab907-a660-4fd6-a5a3-ab9695ea14db"; // send/receive commands to the CAD/CAM
        public static string guidPipeIn = "a9d00971-3ead-4cac-a9c5-1caf16bbc9d8"; // send/receive commands to the CAD/CAM
        public static string guidQuitMsg = "9251ce2f-4bd2-462c-847e-f4d81c28707f";
        public static string guidProgressMsg = "77d694eb-509c-4a45-91a1-ab5eb3970ffb";
        public static string guidFinishedMsg = "46d165eb-509c-4a45-91a1-ab5eb3970ffb";
        public static string guidShowInstallerMsg = "2050d8f3-d844-484c-9606-dc212155f3f5";
        public static string guidHideInstallerMsg = "5439e0ee-82b2-46fd-9d1d-b0c158094935";
    }
}
