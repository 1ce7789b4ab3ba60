namespace History
{
}
