CREATE TABLE FECab (
   EmpresaId INTEGER NOT NULL,
   FEFechaAlta DATE NOT NULL,
   FECabId INTEGER NOT NULL,
   FEFacturaEsExterna SMALLINT,
   FECabEstadoFactura CHAR(20),
   PRIMARY KEY (EmpresaId, FEFechaAlta, FECabId)
);
