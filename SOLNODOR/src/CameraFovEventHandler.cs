using System;


namespace SOLNODOR
{


    /// <summary>Delegate used for handling Camera FOV update events, you can subscribe by using "FovChanged" event </summary>
    /// <param name="sender">Information about the object that raised the event</param>
    /// <param name="e">Parameter containing detailed information about Camera FOV update </param>
    public delegate void CameraFovEventHandler(object sender, CameraFov e);

 


}
