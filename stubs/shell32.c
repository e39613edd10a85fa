/* Stand-in for shell32's SHChangeNotify, which only Windows has: there is no Explorer here to
   tell of a changed file type, so the notice is taken and dropped. The build compiles this into
   libshell32.so beside the .exe, where Mono finds it for "shell32.dll". */
void SHChangeNotify(unsigned int wEventId, unsigned int uFlags, void *dwItem1, void *dwItem2)
{
}
