namespace SBCAST128
{
}
