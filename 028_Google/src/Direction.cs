namespace Google
{
}
