/// <summary>
/// The nCmdShow values of user32's ShowWindow that the wrapper uses.
/// </summary>
internal enum ShowWindowCommands
{
  SW_SHOWNOACTIVATE = 4
}
