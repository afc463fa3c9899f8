ArrayA.cdf library file
