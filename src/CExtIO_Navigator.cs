// The DLL's application class (in C++ derived from MFC's CWinApp): the module's functions only pass pointers to it.
internal struct CExtIO_Navigator
{
}
