/*
 * Static shortcut that hands tracking events to CDServer's upload queue.
 */
using UnityEngine;

public static class TrackingEngine
{
#region event control

    public static void UploadEvent(TrackingEvent te)
    {
        // Dropped silently when CDServer tracking is disabled.
        CDServer.instance.UploadUserEvent(te);
    }
#endregion
}
