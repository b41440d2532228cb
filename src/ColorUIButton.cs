/*
 * Button forwarder that also carries a ColorInfo value for its handler.
 */
using UnityEngine;

public class ColorUIButton : GuiEventForwarder {

    public ColorInfo Color {get; set;}

}
