ArrayB.cdf library file
