// The plug-in's native table of functions, handed in by the program that loads the plug-in; ConfigXmlHelper only stores the pointer.
struct ConfigExecHelper
{
}
